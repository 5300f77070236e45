// Stand-in for Syncfusion DocIO's document model: thin views over the elements of word/document.xml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static Syncfusion.DocIO.DLS.Wml;

namespace Syncfusion.DocIO.DLS
{
    public enum BreakType { LineBreak }

    public enum EntityType { Section, TextBody, Paragraph, Table, TableRow, TableCell, BlockContentControl, TextRange, BookmarkStart, BookmarkEnd }

    public interface IWSection
    {
        EntityCollection ChildEntities { get; }
        WTextBody Body { get; }
        EntityCollection Paragraphs { get; }
    }

    public interface IWParagraph
    {
        EntityCollection Items { get; }
        void AppendText(string text);
        void AppendBreak(BreakType breakType);
        void AppendPicture(Image image);
    }

    public interface IBlockContentControl
    {
        WTextBody TextBody { get; }
    }

    public abstract class Entity
    {
        internal WordDocument Doc;
        internal XElement X;

        // WParagraph: Paragraph, BookmarkStart: BookmarkStart, ...
        public EntityType EntityType => (EntityType)Enum.Parse(typeof(EntityType), GetType().Name.TrimStart('W'));

        public Entity Owner => Doc.Wrap(X.Parent);

        /// <summary>
        /// Wrap builds a new object on every access, so equality in this stub compares the wrapped
        /// XML element rather than object identity.
        /// </summary>
        public override bool Equals(object obj) => obj is Entity e && e.X == X;

        public override int GetHashCode() => X.GetHashCode();
    }

    public abstract class TextBodyItem : Entity
    {
    }

    public abstract class ParagraphItem : Entity
    {
        public WParagraph OwnerParagraph => (WParagraph)Doc.Wrap(X.Ancestors(W + "p").FirstOrDefault());
    }

    // The children of one element, leaving out its properties (w:pPr, w:tblPr, w:sectPr, ...); or only those of one name.
    public class EntityCollection : IEnumerable<Entity>
    {
        readonly WordDocument doc;
        readonly XElement owner;
        readonly string name;

        internal EntityCollection(WordDocument doc, XElement owner, string name = null)
        {
            this.doc = doc;
            this.owner = owner;
            this.name = name;
        }

        List<XElement> Elemente => owner.Elements().Where(e => name == null ? !e.Name.LocalName.EndsWith("Pr") && e.Name.LocalName != "tblGrid" : e.Name.LocalName == name).ToList();

        public int Count => Elemente.Count;

        public Entity this[int index] => doc.Wrap(Elemente[index]);

        public int IndexOf(Entity entity) => Elemente.IndexOf(entity.X);

        public void RemoveAt(int index) => Elemente[index].Remove();

        public void Insert(int index, Entity entity)
        {
            List<XElement> elemente = Elemente;
            if (index < elemente.Count)
                elemente[index].AddBeforeSelf(entity.X);
            else if (elemente.Count > 0)
                elemente.Last().AddAfterSelf(entity.X);
            else
                owner.Add(entity.X);
        }

        public IEnumerator<Entity> GetEnumerator() => Elemente.Select(doc.Wrap).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BodyItemCollection : EntityCollection
    {
        internal BodyItemCollection(WordDocument doc, XElement owner) : base(doc, owner)
        {
        }
    }

    public class WSection : Entity, IWSection
    {
        public EntityCollection ChildEntities => new EntityCollection(Doc, X, "body");

        public WTextBody Body => (WTextBody)Doc.Wrap(X.Element(W + "body"));

        public EntityCollection Paragraphs => new EntityCollection(Doc, X.Element(W + "body"), "p");
    }

    public class WTextBody : Entity
    {
        public BodyItemCollection ChildEntities => new BodyItemCollection(Doc, X);

        // Legacy text form fields: the run that begins the field holds w:ffData with w:textInput.
        public List<WFormField> FormFields => X.Descendants(W + "ffData").Where(f => f.Element(W + "textInput") != null).Select(f => new WFormField(f.Parent.Parent)).ToList();
    }

    public class WFormField
    {
        readonly XElement beginn;

        internal WFormField(XElement beginn)
        {
            this.beginn = beginn;
        }

        public string Name => (string)beginn.Descendants(W + "name").First().Attribute(W + "val");

        // Replaces the field's result: the runs between its separate and end marks.
        public string Text
        {
            set
            {
                XElement trenner = beginn.ElementsAfterSelf().First(r => Feldzeichen(r) == "separate");
                trenner.ElementsAfterSelf().TakeWhile(r => Feldzeichen(r) != "end").Remove();
                trenner.AddAfterSelf(Run(value));
            }
        }

        static string Feldzeichen(XElement run) => (string)run.Element(W + "fldChar")?.Attribute(W + "fldCharType");
    }

    public class WParagraph : TextBodyItem, IWParagraph
    {
        public WParagraph(WordDocument doc)
        {
            Doc = doc;
            X = new XElement(W + "p");
        }

        internal WParagraph()
        {
        }


        internal IEnumerable<XElement> Texte => X.Descendants(W + "t");

        internal string Text => string.Concat(Texte.Select(t => t.Value));

        public EntityCollection Items => new EntityCollection(Doc, X);

        public EntityCollection ChildEntities => Items;

        public WTextBody OwnerTextBody => (WTextBody)Doc.Wrap(X.Parent);

        public void AppendText(string text) => X.Add(Run(text));

        public void AppendBreak(BreakType breakType) => X.Add(new XElement(W + "r", new XElement(W + "br")));

        public void AppendPicture(Image image) => X.Add(Doc.Bild(image));

        // Each match is cut out of the runs it spans; the run where it starts gets the new text.
        public void Replace(Regex pattern, string replace)
        {
            foreach (Match m in pattern.Matches(Text).Cast<Match>().Reverse())
            {
                int a = 0;
                foreach (XElement t in Texte.ToList())
                {
                    int b = a + t.Value.Length;
                    if (b > m.Index && a < m.Index + m.Length)
                    {
                        t.Value = t.Value.Substring(0, Math.Max(m.Index - a, 0)) + (a <= m.Index ? replace : "") + t.Value.Substring(Math.Min(m.Index + m.Length - a, t.Value.Length));
                        t.SetAttributeValue(XNamespace.Xml + "space", "preserve");
                    }
                    a = b;
                }
            }
        }

        /// <summary>
        /// Only the plain text of the selection is used; DocIO's overload also carries the
        /// selection's formatting.
        /// </summary>
        public void Replace(Regex pattern, TextSelection textSelection) => Replace(pattern, textSelection.Text);
    }

    public class WTable : TextBodyItem
    {
        public EntityCollection Rows => new EntityCollection(Doc, X, "tr");
    }

    public class WTableRow : Entity
    {
        public EntityCollection Cells => new EntityCollection(Doc, X, "tc");
    }

    public class WTableCell : WTextBody
    {
    }

    public class BlockContentControl : TextBodyItem, IBlockContentControl
    {
        public WTextBody TextBody => (WTextBody)Doc.Wrap(X.Element(W + "sdtContent"));
    }

    public class WTextRange : ParagraphItem
    {
    }

    public class BookmarkStart : ParagraphItem
    {
        public BookmarkStart(WordDocument doc, string name)
        {
            Doc = doc;
            X = new XElement(W + "bookmarkStart", new XAttribute(W + "id", doc.NeueBookmarkId()), new XAttribute(W + "name", name));
        }

        internal BookmarkStart()
        {
        }
    }

    public class BookmarkEnd : ParagraphItem
    {
        // Pairs with the start of that name, which is in the document already.
        public BookmarkEnd(WordDocument doc, string name)
        {
            Doc = doc;
            // Unlike DocIO, this constructor needs the bookmark start of that name to exist
            // already; otherwise FindByName returns null and this line throws.
            X = new XElement(W + "bookmarkEnd", doc.Bookmarks.FindByName(name).BookmarkStart.X.Attribute(W + "id"));
        }

        internal BookmarkEnd()
        {
        }
    }
}

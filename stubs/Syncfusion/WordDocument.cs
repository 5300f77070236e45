// Stand-in for Syncfusion DocIO (not served by NuGet: paid licence). It works on the Word package
// itself: word/document.xml through System.Xml.Linq, every other part carried over on save.
// OOXML Word packages only (docx, docm, dotx, dotm); any other data throws.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static Syncfusion.DocIO.DLS.Wml;

namespace Syncfusion.DocIO
{
    public enum FormatType { Automatic, Docx, Docm, Dotx, Dotm }
}

namespace Syncfusion.DocIO.DLS
{
    internal static class Wml
    {
        internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        internal static bool Inhalt(XElement e) => e.Name != W + "pPr";

        // One run of text; a line break in the text becomes a w:br.
        internal static XElement Run(string text) => new XElement(W + "r", text.Replace("\r\n", "\n").Split('\n').Select((zeile, i) => new[] { i > 0 ? new XElement(W + "br") : null, new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), zeile) }));
    }

    public class WordDocument
    {
        static readonly Dictionary<string, FormatType> Formate = new Dictionary<string, FormatType>
        {
            { "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml", FormatType.Docx },
            { "application/vnd.ms-word.document.macroEnabled.main+xml", FormatType.Docm },
            { "application/vnd.openxmlformats-officedocument.wordprocessingml.template.main+xml", FormatType.Dotx },
            { "application/vnd.ms-word.template.macroEnabledTemplate.main+xml", FormatType.Dotm },
        };
        const string BildXml = "<w:r xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main'><w:drawing><wp:inline xmlns:wp='http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing'>"
            + "<wp:extent cx='{0}' cy='{1}'/><wp:docPr id='{3}' name='Bild{3}'/><a:graphic xmlns:a='http://schemas.openxmlformats.org/drawingml/2006/main'><a:graphicData uri='http://schemas.openxmlformats.org/drawingml/2006/picture'>"
            + "<pic:pic xmlns:pic='http://schemas.openxmlformats.org/drawingml/2006/picture'><pic:nvPicPr><pic:cNvPr id='0' name='Bild{3}'/><pic:cNvPicPr/></pic:nvPicPr>"
            + "<pic:blipFill><a:blip r:embed='{2}' xmlns:r='http://schemas.openxmlformats.org/officeDocument/2006/relationships'/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
            + "<pic:spPr><a:xfrm><a:off x='0' y='0'/><a:ext cx='{0}' cy='{1}'/></a:xfrm><a:prstGeom prst='rect'><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing></w:r>";

        readonly Dictionary<string, byte[]> teile = new Dictionary<string, byte[]>();
        internal readonly XDocument Xml;

        public WordDocument(Stream stream) : this(stream, FormatType.Automatic)
        {
        }

        /// <summary>
        /// The format argument is ignored. The format always comes from [Content_Types].xml,
        /// whereas DocIO reads the stream as the format it is given.
        /// </summary>
        public WordDocument(Stream stream, FormatType type)
        {
            // Like any reader of a stream, from its current position on.
            MemoryStream rest = new MemoryStream();
            stream.CopyTo(rest);
            using (ZipArchive zip = new ZipArchive(rest, ZipArchiveMode.Read))
                foreach (ZipArchiveEntry eintrag in zip.Entries)
                    using (MemoryStream m = new MemoryStream())
                    {
                        eintrag.Open().CopyTo(m);
                        teile[eintrag.FullName] = m.ToArray();
                    }
            string typ = (string)Teil("[Content_Types].xml").Root.Elements().FirstOrDefault(e => (string)e.Attribute("PartName") == "/word/document.xml")?.Attribute("ContentType");
            ActualFormatType = Formate[typ ?? ""];
            Xml = Teil("word/document.xml");
        }

        public FormatType ActualFormatType { get; }

        /// <summary>
        /// Unlike DocIO, which starts a new section at each section break, the whole body is always
        /// one section here.
        /// </summary>
        public IEnumerable<IWSection> Sections => new[] { (WSection)Wrap(Xml.Root) };

        public BookmarkCollection Bookmarks => new BookmarkCollection(this);

        public TextSelection[] FindAll(string given, bool caseSensitive, bool wholeWord)
        {
            string grenze = wholeWord ? @"\b" : "";
            Regex suche = new Regex(grenze + Regex.Escape(given) + grenze, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            TextSelection[] gefunden = Xml.Descendants(W + "p").Select(p => new WParagraph { Doc = this, X = p })
                .SelectMany(p => suche.Matches(p.Text).Cast<Match>().Select(m => new TextSelection(p, m))).ToArray();
            return gefunden.Length == 0 ? null : gefunden;
        }

        /// <summary>
        /// formatType is ignored: the package is written back with its original parts and content
        /// types, so no conversion to another format takes place, unlike DocIO.
        /// </summary>
        public void Save(Stream stream, FormatType formatType)
        {
            teile["word/document.xml"] = Bytes(Xml);
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                foreach (KeyValuePair<string, byte[]> teil in teile)
                    using (Stream s = zip.CreateEntry(teil.Key).Open())
                        s.Write(teil.Value, 0, teil.Value.Length);
        }

        /// <summary>
        /// Does nothing, because the document lives entirely in memory.
        /// </summary>
        public void Close()
        {
        }

        internal Entity Wrap(XElement x)
        {
            switch (x?.Name.LocalName)
            {
                case null: return null;
                case "document": return new WSection { Doc = this, X = x };
                case "body": case "sdtContent": return new WTextBody { Doc = this, X = x };
                case "p": return new WParagraph { Doc = this, X = x };
                case "tbl": return new WTable { Doc = this, X = x };
                case "tr": return new WTableRow { Doc = this, X = x };
                case "tc": return new WTableCell { Doc = this, X = x };
                case "sdt": return new BlockContentControl { Doc = this, X = x };
                case "bookmarkStart": return new BookmarkStart { Doc = this, X = x };
                case "bookmarkEnd": return new BookmarkEnd { Doc = this, X = x };
                // Every other element, whether a run, hyperlink, field or anything else, becomes a
                // WTextRange here, where DocIO has a separate type for each kind.
                default: return new WTextRange { Doc = this, X = x };
            }
        }

        /// <summary>
        /// The new id is one above the highest existing bookmark id: ids 0 and 3 give 4, and a
        /// document without bookmarks gives 1.
        /// </summary>
        internal int NeueBookmarkId() => Xml.Descendants(W + "bookmarkStart").Select(b => (int)b.Attribute(W + "id")).DefaultIfEmpty(0).Max() + 1;

        // The picture as a PNG part with its relationship; returns the run that shows it inline.
        internal XElement Bild(Image image)
        {
            Guid g = Guid.NewGuid();
            string id = "R" + g.ToString("N");
            using (MemoryStream m = new MemoryStream())
            {
                image.Save(m, ImageFormat.Png);
                teile["word/media/" + id + ".png"] = m.ToArray();
            }
            XDocument rels = Teil("word/_rels/document.xml.rels");
            rels.Root.Add(new XElement(rels.Root.Name.Namespace + "Relationship", new XAttribute("Id", id), new XAttribute("Target", "media/" + id + ".png"),
                new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image")));
            teile["word/_rels/document.xml.rels"] = Bytes(rels);
            XDocument typen = Teil("[Content_Types].xml");
            if (!typen.Root.Elements().Any(e => (string)e.Attribute("Extension") == "png"))
                typen.Root.AddFirst(new XElement(typen.Root.Name.Namespace + "Default", new XAttribute("Extension", "png"), new XAttribute("ContentType", "image/png")));
            teile["[Content_Types].xml"] = Bytes(typen);
            // Size is set in EMU at 9525 per pixel, so a 100 by 50 pixel image becomes 952500 by
            // 476250, with no regard for the image's own resolution.
            return XElement.Parse(string.Format(BildXml, image.Width * 9525L, image.Height * 9525L, id, g.GetHashCode() & int.MaxValue));
        }

        XDocument Teil(string name) => XDocument.Load(new MemoryStream(teile[name]), LoadOptions.PreserveWhitespace);

        static byte[] Bytes(XDocument xml)
        {
            MemoryStream m = new MemoryStream();
            xml.Save(m, SaveOptions.DisableFormatting);
            return m.ToArray();
        }
    }

    public class BookmarkCollection
    {
        readonly WordDocument doc;

        internal BookmarkCollection(WordDocument doc)
        {
            this.doc = doc;
        }

        public Bookmark FindByName(string name)
        {
            XElement start = doc.Xml.Descendants(W + "bookmarkStart").FirstOrDefault(b => (string)b.Attribute(W + "name") == name);
            XElement ende = doc.Xml.Descendants(W + "bookmarkEnd").FirstOrDefault(b => (string)b.Attribute(W + "id") == (string)start?.Attribute(W + "id"));
            return start == null ? null : new Bookmark((BookmarkStart)doc.Wrap(start), (BookmarkEnd)doc.Wrap(ende));
        }

        public void Remove(Bookmark bookmark)
        {
            bookmark.BookmarkStart.X.Remove();
            bookmark.BookmarkEnd.X.Remove();
        }
    }

    public class Bookmark
    {
        internal Bookmark(BookmarkStart start, BookmarkEnd end)
        {
            BookmarkStart = start;
            BookmarkEnd = end;
        }

        public BookmarkStart BookmarkStart { get; }
        public BookmarkEnd BookmarkEnd { get; }
    }

    public class BookmarksNavigator
    {
        readonly WordDocument doc;
        XElement start, ende;

        public BookmarksNavigator(WordDocument doc)
        {
            this.doc = doc;
        }

        public void MoveToBookmark(string bookmarkName)
        {
            Bookmark bookmark = doc.Bookmarks.FindByName(bookmarkName) ?? throw new ArgumentException("Bookmark not found: " + bookmarkName);
            start = bookmark.BookmarkStart.X;
            ende = bookmark.BookmarkEnd.X;
        }

        public void InsertText(string text) => start.AddAfterSelf(Run(text));

        // The paragraph's content goes in at the bookmark, inside the paragraph that holds it.
        public void InsertParagraph(IWParagraph paragraph) => start.AddAfterSelf(((WParagraph)paragraph).X.Elements().Where(Inhalt));

        // Copies: the rest of the first paragraph, the blocks between, the start of the last paragraph.
        public TextBodyPart GetBookmarkContent()
        {
            XElement ps = start.Parent, pe = ende.Parent;
            List<XElement> teile = new List<XElement>();
            if (ps == pe)
                teile.Add(Absatz(ps, start.ElementsAfterSelf().TakeWhile(e => e != ende)));
            else
            {
                teile.Add(Absatz(ps, start.ElementsAfterSelf()));
                teile.AddRange(ps.ElementsAfterSelf().TakeWhile(e => e != pe).Select(e => new XElement(e)));
                teile.Add(Absatz(pe, ende.ElementsBeforeSelf().Where(Inhalt)));
            }
            return new TextBodyPart(teile.Select(doc.Wrap).Cast<TextBodyItem>().ToList());
        }

        public void ReplaceBookmarkContent(TextBodyPart bodyPart)
        {
            XElement ps = start.Parent, pe = ende.Parent;
            List<XElement> teile = bodyPart.BodyItems.Select(i => i.X).ToList();
            if (ps == pe)
                start.ElementsAfterSelf().TakeWhile(e => e != ende).Remove();
            else
            {
                start.ElementsAfterSelf().Remove();
                ps.ElementsAfterSelf().TakeWhile(e => e != pe).Remove();
                ende.ElementsBeforeSelf().Where(Inhalt).Remove();
            }
            start.AddAfterSelf(teile[0].Elements().Where(Inhalt));
            if (teile.Count > 1)
            {
                ende.AddBeforeSelf(teile.Last().Elements().Where(Inhalt));
                ps.AddAfterSelf(teile.Skip(1).Take(teile.Count - 2));
            }
            else if (ps != pe)
            {
                // one paragraph of content joins the two paragraphs round the bookmark
                ps.Add(pe.Elements().Where(Inhalt));
                pe.Remove();
            }
        }

        /// <summary>
        /// saveFormatting is ignored: the text goes in as a plain run without the formatting of the
        /// text it replaces, unlike DocIO.
        /// </summary>
        public void ReplaceBookmarkContent(string text, bool saveFormatting) => ReplaceBookmarkContent(new TextBodyPart(new List<TextBodyItem> { new WParagraph { Doc = doc, X = new XElement(W + "p", Run(text)) } }));

        static XElement Absatz(XElement p, IEnumerable<XElement> inhalt) => new XElement(W + "p", p.Element(W + "pPr"), inhalt);
    }

    public class TextBodyPart
    {
        internal TextBodyPart(List<TextBodyItem> bodyItems)
        {
            BodyItems = bodyItems;
        }

        public List<TextBodyItem> BodyItems { get; }
    }

    public class TextSelection
    {
        readonly WParagraph absatz;
        readonly Match treffer;

        internal TextSelection(WParagraph absatz, Match treffer)
        {
            this.absatz = absatz;
            this.treffer = treffer;
        }

        internal string Text => treffer.Value;

        // The run in which the found text starts.
        public WTextRange GetAsOneRange()
        {
            int pos = 0;
            // Unlike DocIO, which gives one range holding exactly the found text, this returns the
            // whole run where the match begins. That run may hold more text, or only part of the
            // match.
            XElement t = absatz.Texte.First(e => (pos += e.Value.Length) > treffer.Index);
            return (WTextRange)absatz.Doc.Wrap(t.Parent);
        }
    }
}

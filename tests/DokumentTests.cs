/*
 * Integration tests that drive document generation end to end over a live SQL connection. Helpers
 * insert a template row, run DocGen on it, then unzip the resulting Word package and compare the
 * text of its paragraphs. The template Vorlage.docx is read once as Base64 and reused by most
 * tests, which is why some tests copy or edit it in memory instead of changing the file. The tests
 * cover reading values back, non-Word types, SQL error propagation, facsimile handling,
 * bookmark-scoped replacement, file type detection and fetching documents as PDF.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BELTATRA_Database;
using DOCGEN.Generator;
using DOCGEN.Klassen;
using Model;
using Syncfusion.DocIO.DLS;
using UglyToad.PdfPig;
using Xunit;

namespace DOCGEN.Tests
{
    // Against the SQL Server stand-in and MariaDB as stubs/start.sh starts them.
    public class DokumentTests
    {
        /// <summary>
        /// The helpers, DocGen, both generators and clsGetDoc all receive this one string, so they
        /// all work against the same server.
        /// </summary>
        const string Verbindung = "Data Source=127.0.0.1,1433;User ID=sa;Password=beltatra";
        /// <summary>
        /// Paragraphs (p), text runs (t) and drawings are looked up under this namespace in the
        /// unzipped document.xml.
        /// </summary>
        static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        /// <summary>
        /// This is a static initializer, so it runs once; if Vorlage.docx is missing from the base
        /// directory, the type initializer fails and with it every test in the class.
        /// </summary>
        static readonly string Vorlage = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Vorlage.docx")));

        static string Sql(string sql, string wert = "", string typ = "")
        {
            using (SqlConnection conn = new SqlConnection(Verbindung))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@wert", wert);
                cmd.Parameters.AddWithValue("@typ", typ);
                conn.Open();
                return cmd.ExecuteScalar().ToString();
            }
        }

        /// <summary>
        /// The tests set either the bookmark names TMBeginn/TMEnd or FieldName and leave the other
        /// empty; the read-back check depends on this because it concatenates both.
        /// </summary>
        static clsDocValue Wert(string beginn, string ende, string feld, string wert) => new clsDocValue { TMBeginn = beginn, TMEnd = ende, FieldName = feld, Value = wert };

        /// <summary>
        /// The flag verwenden is passed through unchanged, so tests can try mixed casing such as
        /// "tRuE" as well as null; the returned DocGen carries the DokumentID of any document that
        /// was created.
        /// </summary>
        static DocGen Anlegen(string typ, string vorlage, string verwenden, params clsDocValue[] werte)
        {
            // @@IDENTITY is session-scoped and each Sql call opens its own connection, so the id
            // must be selected in the same batch as the insert.
            string nr = Sql("insert into vorlagen (anwendungstyp, vorlage) values (@typ, @wert); select @@IDENTITY", vorlage, typ);
            DocGen docgen = new DocGen(Verbindung);
            docgen.GenDoc(new clsDocData { VorlageNr = nr, UseBELTATRA_Values = verwenden, DocValues = werte.ToList() });
            return docgen;
        }

        /// <summary>
        /// Descendants also finds paragraphs nested in tables or text boxes, and it returns them in
        /// document order, which the index-based assertions rely on.
        /// </summary>
        static List<XElement> Absaetze(string base64)
        {
            using (ZipArchive zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(base64))))
                return XDocument.Load(zip.GetEntry("word/document.xml").Open()).Descendants(W + "p").ToList();
        }

        /// <summary>
        /// Joining every w:t run makes a paragraph that is split across several runs compare as one
        /// string; tabs and breaks are not w:t elements and drop out.
        /// </summary>
        static string Text(XElement absatz) => string.Concat(absatz.Descendants(W + "t").Select(t => t.Value));

        [Fact]
        public void GenDoc_legt_Dokument_mit_Werten_an_nur_wenn_gewuenscht()
        {
            // The read-back must list both given values in order, followed by Text1, which is
            // compared only by its first seven characters.
            DocGen docgen = Anlegen("DOCX", Vorlage, "tRuE", Wert("Anrede", "", "", "Hallo"), Wert("", "", "Text2", "Feld"));
            clsDocData gelesen = new clsDocData();
            new DocGenerator_from_BELTATRA(Verbindung).generate_docdata(docgen.DokumentID, ref gelesen);
            Assert.Equal(new[] { "Anrede=Hallo", "Text2=Feld", "Text1=Das ist" }, gelesen.DocValues.Select(w => w.TMBeginn + w.FieldName + "=" + w.Value.Substring(0, Math.Min(7, w.Value.Length))));

            // Counting rows before and after shows that the "false" and null calls inserted
            // nothing, not merely that they returned an empty id.
            string anzahl = Sql("select count(*) from dokumente");
            DocGen ohne = Anlegen("DOCX", Vorlage, "false", Wert("Anrede", "", "", "Hallo"));
            Assert.Equal("", ohne.DokumentID);
            Assert.Equal("", Anlegen("DOCX", Vorlage, null).DokumentID);
            Assert.Equal(anzahl, Sql("select count(*) from dokumente"));
        }

        [Fact]
        public void Generate_Doc_BELTATRA_ausser_Word()
        {
            DocGenerator_from_BELTATRA generator = new DocGenerator_from_BELTATRA(Verbindung);
            // For PDF, the stored template must come back as the same Base64 string; for XLSX and
            // ODT the result is an empty string.
            Assert.Equal("JVBERi0x", generator.Generate_Doc_BELTATRA(Anlegen("PDF", "JVBERi0x", "True").DokumentID));
            Assert.Equal("", generator.Generate_Doc_BELTATRA(Anlegen("XLSX", "UEsDBA==", "True").DokumentID));
            Assert.Equal("", generator.Generate_Doc_BELTATRA(Anlegen("ODT", "UEsDBA==", "True").DokumentID));
        }

        [Fact]
        public void Fehler_von_MariaDB_kommt_als_SqlException()
        {
            // A query on a table that does not exist must surface as SqlException, and its message
            // must name that table.
            SqlException fehler = Assert.Throws<SqlException>(() => new BELTATRA_DB(Verbindung).Get_Tabledata("select * from gibtsnicht", false, true, null));
            Assert.Contains("gibtsnicht", fehler.Message);
        }

        [Fact]
        public void Generate_Doc_BELTATRA_fuellt_Word_Vorlage()
        {
            // Saves a blank 60x20 PNG at a fixed path before generating, so a signature image
            // exists for the facsimile; the directory on the x: drive must exist.
            using (Bitmap bild = new Bitmap(60, 20))
                bild.Save(@"x:\docdemo\unterschriften\solnofen1.png", ImageFormat.Png);
            DocGen docgen = Anlegen("DOCX", Vorlage, "True", Wert("Anrede", "", "", "Hallo"), Wert("BetreffAnfang", "BetreffEnde", "", " Neuer Betreff"),
                Wert("", "", "Text2", "Feldwert"), Wert("TGEDKVornameNameLinksB99", "", "", "Erika Müller"));
            List<XElement> absaetze = Absaetze(new DocGenerator_from_BELTATRA(Verbindung).Generate_Doc_BELTATRA(docgen.DokumentID));
            List<string> texte = absaetze.Select(Text).ToList();

            // The indices depend on the template's paragraph layout. The leading space of " Neuer
            // Betreff" joins it to "Betreff:", and the trailing "." shows that text after
            // BetreffEnde is kept.
            Assert.Equal("Anrede: Hallo", texte[0]);
            Assert.Equal("Betreff: Neuer Betreff.", texte[2]);
            Assert.StartsWith("Text: Das ist der Text", texte[3]);
            Assert.Equal("Feld: Feldwert", texte[4]);
            // Single requires exactly one paragraph with a drawing, and that paragraph must hold
            // the name value. The paragraph right after it must read ZenvoNo, and the one after
            // that "Ende".
            XElement faksimile = absaetze.Single(a => a.Descendants(W + "drawing").Any());
            Assert.Equal("Erika Müller", Text(faksimile));
            Assert.Equal(absaetze.IndexOf(faksimile) + 1, texte.IndexOf("ZenvoNo"));
            Assert.Equal("Ende", texte[texte.IndexOf("ZenvoNo") + 1]);
        }

        [Fact]
        public void Generate_Word_ohne_Faksimile()
        {
            // Deleting the copy first means the final File.Exists check proves that generation
            // with As_Faksimile "False" wrote no gaga.docx.
            string kopie = @"x:\docdemo\unterschriften\gaga.docx";
            File.Delete(kopie);
            clsDocData docdata = new clsDocData { As_Faksimile = "False", DocValues = new List<clsDocValue> { Wert("TGEDKVornameNameLinksB99", "", "", "Erika Müller") } };
            List<XElement> absaetze = Absaetze(new SynFWord().Generate_Word(Vorlage, docdata));
            Assert.Contains("Erika Müller", absaetze.Select(Text));
            Assert.DoesNotContain(absaetze, a => a.Descendants(W + "drawing").Any());
            Assert.False(File.Exists(kopie));
        }

        [Fact]
        public void Generate_Word_Faksimile_ohne_Platzhalter()
        {
            // The array is written into an expandable MemoryStream because Update mode rewrites
            // the archive in the stream. leaveOpen true keeps vorlage readable after the zip is
            // disposed, and that disposal writes the changes.
            byte[] inhalt = Convert.FromBase64String(Vorlage);
            MemoryStream vorlage = new MemoryStream();
            vorlage.Write(inhalt, 0, inhalt.Length);
            using (ZipArchive zip = new ZipArchive(vorlage, ZipArchiveMode.Update, true))
            using (Stream teil = zip.GetEntry("word/document.xml").Open())
            {
                // Renaming the ZenvoNo text removes that placeholder. The new XML is shorter, so
                // SetLength(0) is needed first, or old bytes would remain past its end.
                byte[] xml = Encoding.UTF8.GetBytes(new StreamReader(teil).ReadToEnd().Replace("ZenvoNo", "Zenvo"));
                teil.SetLength(0);
                teil.Write(xml, 0, xml.Length);
            }
            clsDocData docdata = new clsDocData { As_Faksimile = "True", DocValues = new List<clsDocValue> { Wert("Anrede", "", "", "Hallo") } };
            // Passes if generation with As_Faksimile "True" still fills Anrede when the
            // placeholder is missing.
            Assert.Contains("Anrede: Hallo", Absaetze(new SynFWord().Generate_Word(Convert.ToBase64String(vorlage.ToArray()), docdata)).Select(Text));
        }

        [Fact]
        public void ReplaceBookmarkText_nur_innerhalb_der_Textmarke()
        {
            // The expected sentence shows that only the "Gruß" inside bookmark Gruss becomes
            // "Grüße", while the one outside it stays. The call with a bookmark name that does not
            // exist must neither throw nor change the text.
            WordDocument doc = new WordDocument(new MemoryStream(Convert.FromBase64String(Vorlage)));
            SynFWord.ReplaceBookmarkText(doc, "Gruss", "Gruß", "Grüße");
            SynFWord.ReplaceBookmarkText(doc, "Gibtsnicht", "Gruß", "Grüße");
            MemoryStream gespeichert = new MemoryStream();
            doc.Save(gespeichert, Syncfusion.DocIO.FormatType.Docx);
            Assert.Contains("Gruß aus Berlin, Grüße aus Hamburg", Absaetze(Convert.ToBase64String(gespeichert.ToArray())).Select(Text));
        }

        [Fact]
        public void Dateityp_erkennen()
        {
            // A zip holding only an empty xl/workbook.xml has no docProps/app.xml, so XlsIO's Open
            // gets an empty version, splits it to "" and falls to the Excel2007 default. Plain
            // UTF-8 text must give "".
            MemoryStream mappe = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(mappe, ZipArchiveMode.Create))
                zip.CreateEntry("xl/workbook.xml");
            UglyToad.PdfPig.Writer.PdfDocumentBuilder pdf = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
            pdf.AddPage(UglyToad.PdfPig.Content.PageSize.A4);

            clsGetDoc getdoc = new clsGetDoc(Verbindung);
            Assert.Equal("Docx", getdoc.get_doc_filetype(Vorlage));
            Assert.Equal("Excel2007", getdoc.get_doc_filetype(Convert.ToBase64String(mappe.ToArray())));
            Assert.Equal("PDF", getdoc.get_doc_filetype(Convert.ToBase64String(pdf.Build())));
            Assert.Equal("", getdoc.get_doc_filetype(Convert.ToBase64String(Encoding.UTF8.GetBytes("nur Text"))));
            // test_filetype takes a file path instead of Base64 content.
            Assert.Equal("Docx", getdoc.test_filetype(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Vorlage.docx")));
        }

        [Fact]
        public void GetDoc_und_GetDocAsPDF()
        {
            clsGetDoc getdoc = new clsGetDoc(Verbindung);
            // Stores the template directly as a document row; GetDoc must return exactly the same
            // Base64.
            string word = Sql("insert into dokumente (dokument) values (@wert); select @@IDENTITY", Vorlage);
            Assert.Equal(Vorlage, getdoc.GetDoc(word));

            string pdf = getdoc.GetDocAsPDF(word);
            using (PdfDocument gelesen = PdfDocument.Open(Convert.FromBase64String(pdf)))
                Assert.Contains("Gruß aus Hamburg", string.Join(" ", gelesen.GetPages().Select(s => s.Text)));
            // Storing the generated PDF as a new document and converting it again must return it
            // unchanged, so a PDF is passed through rather than converted.
            Assert.Equal(pdf, getdoc.GetDocAsPDF(Sql("insert into dokumente (dokument) values (@wert); select @@IDENTITY", pdf)));
        }
    }
}

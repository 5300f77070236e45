// Stand-in for Syncfusion PDF and DocToPDFConverter. Reading hands on to PdfPig; the converter is a plain
// renderer: each paragraph's text as lines on A4 pages (DejaVuSans), no layout beyond lines and page breaks.
using System;
using System.IO;
using System.Linq;
using Syncfusion.DocIO.DLS;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        readonly byte[] inhalt;

        internal PdfDocument(byte[] inhalt)
        {
            this.inhalt = inhalt;
        }

        public void Save(Stream stream) => stream.Write(inhalt, 0, inhalt.Length);

        // The document is only bytes in memory; there is nothing to release.
        public void Close(bool completely)
        {
        }
    }
}

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument
    {
        readonly UglyToad.PdfPig.PdfDocument gelesen;

        public PdfLoadedDocument(byte[] file)
        {
            gelesen = UglyToad.PdfPig.PdfDocument.Open(file);
        }

        public void Close(bool completely) => gelesen.Dispose();
    }
}

namespace Syncfusion.DocToPDFConverter
{
    public class DocToPDFConverter
    {
        const int Zeichen = 90;

        public Pdf.PdfDocument ConvertToPDF(WordDocument document)
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont schrift = builder.AddTrueTypeFont(File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"));
            PdfPageBuilder seite = null;
            double y = 0;
            foreach (string text in document.Xml.Descendants(Wml.W + "p").Select(p => ((WParagraph)document.Wrap(p)).Text))
                for (int i = 0; i == 0 || i < text.Length; i += Zeichen)
                {
                    if (seite == null || y < 50)
                    {
                        seite = builder.AddPage(PageSize.A4);
                        y = 790;
                    }
                    if (text.Length > 0)
                        seite.AddText(text.Substring(i, Math.Min(Zeichen, text.Length - i)), 11, new PdfPoint(50, y), schrift);
                    y -= 15;
                }
            return new Pdf.PdfDocument(builder.Build());
        }
    }
}

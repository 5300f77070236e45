/*
 * Declares two classes that hold nothing but empty constructors.
 */
using Model;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.Pdf;
using Syncfusion.XlsIO;

namespace DOCGEN.Klassen
{
    public class SyncFPDF
    {
        public SyncFPDF()
        {

        }

    }

    class SyndFExcel
    {
        public SyndFExcel() { }
    }


}

/*
 * Loads stored documents as base64 and detects their format. GetDoc reads a document by id through
 * the database class, which is built from the stored connection string. GetDocAsPDF passes that
 * result to get_doc_filetype: it returns a PDF unchanged, converts Word formats to PDF, and
 * returns an empty string otherwise. get_doc_filetype tries the bytes as Word, then as an Excel
 * workbook, then as PDF, and returns the first that opens.
 */
using System;
using beltatra_dms;
using Helper;
using NLog;
using Syncfusion.XlsIO;

namespace DOCGEN
{
    public class clsGetDoc
    {
        string connectionstring = "";
        public clsGetDoc(string Connectionstring)
        {
            connectionstring = Connectionstring;
        }
        public String test_filetype(string filename)
        {
            string base64 = ConvertFileToBase64(filename);
            return get_doc_filetype(base64);
        }

        public String GetDocAsPDF(string Docid)
        {
           
            string dokument=GetDoc(Docid);
            string typ = get_doc_filetype(dokument);
            // Only the PDF probe in get_doc_filetype returns the exact text "PDF".
            if (typ == "PDF")
                return dokument;
            // The Word probe returns a FormatType member name such as "Docx", so Word documents
            // pass this check; an empty result fails it.
            if (Enum.IsDefined(typeof(Syncfusion.DocIO.FormatType), typ))
            {
                System.IO.MemoryStream pdf = new System.IO.MemoryStream();
                // The base64 text is decoded again into a fresh stream, because the detection
                // step's stream is not available here.
                Syncfusion.DocIO.DLS.WordDocument wordDoc = new Syncfusion.DocIO.DLS.WordDocument(new System.IO.MemoryStream(EncodeExtensions.DecodeBase642ByteArray(dokument)));
                Syncfusion.Pdf.PdfDocument pdfDoc = new Syncfusion.DocToPDFConverter.DocToPDFConverter().ConvertToPDF(wordDoc);
                pdfDoc.Save(pdf);
                pdfDoc.Close(true);
                wordDoc.Close();
                return Convert.ToBase64String(pdf.ToArray());
            }
            return "";
        }
        public String GetDoc(string Docid)
        {
            // The lookup runs before the id check below, so an empty id still queries the
            // database, but its result is discarded.
            BELTATRA_Database.BELTATRA_DB db = new BELTATRA_Database.BELTATRA_DB(connectionstring);
            string dokument = db.GetDocumentAsBase64(Docid);
            if (Docid != "")
            {
            
                return dokument;
            }
            else
            {
                return "";
            }
           

        }

        public String ConvertFileToBase64(string fileName)
        {
           
            string base64 = "";
           using (System.IO.FileStream inFile = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
           {
               System.IO.BinaryReader binReader = new System.IO.BinaryReader(inFile);

               // Convert.ToInt32 throws OverflowException for files longer than int.MaxValue
               // bytes, so such files are not read.
               byte[] binFile = binReader.ReadBytes(Convert.ToInt32(inFile.Length));

               base64 = Convert.ToBase64String(binFile);
               inFile.Close();
           }
           return base64;
        }


        public string get_doc_filetype(string document)
        {
            var sFileReturn = "";

            // Invalid base64 throws FormatException here, outside any try block, so it reaches the
            // caller.
            System.IO.MemoryStream stream = new System.IO.MemoryStream(Convert.FromBase64String(document));
            
            try
            {
                // A failure in any probe is swallowed and detection falls through to the next
                // format.
                Syncfusion.DocIO.DLS.WordDocument wordDoc = new Syncfusion.DocIO.DLS.WordDocument(stream);
                sFileReturn = wordDoc.ActualFormatType.ToString();
                wordDoc.Close();
                wordDoc = null;

                return sFileReturn;
            }
            catch { }
            finally { }

            // The stream is reused after the Word attempt, so it is rewound before the workbook is opened.
            try
            {
                stream.Position = 0;
                ExcelEngine excelEngine = new ExcelEngine();
                IApplication app = excelEngine.Excel;
                IWorkbook workbook = app.Workbooks.Open(stream);

                // The result is the workbook's version name, which is not a FormatType name.
                sFileReturn = workbook.Version.ToString();
                workbook = null;
                app = null;
                excelEngine.Dispose();
                excelEngine = null;

                return sFileReturn;
            }
            catch { }
            finally { }


          
            try
            {
                // The PDF probe decodes the base64 again instead of reusing the stream.
                Syncfusion.Pdf.Parsing.PdfLoadedDocument pdfDocument = new Syncfusion.Pdf.Parsing.PdfLoadedDocument(EncodeExtensions.DecodeBase642ByteArray(document));
                pdfDocument.Close(true);
                pdfDocument = null;
               

                return "PDF";
            }
            catch { }
            finally { }
            // This is reached only when all three probes fail, and it then returns the empty
            // string.
            return sFileReturn;

        }

    }
}

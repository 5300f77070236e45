// The host's part: stores a Word template, creates a document with values and generates it.
// Arguments: connection string, Word template file, values as NAME=VALUE (a bookmark or form field name).
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using BELTATRA_Logging;
using DOCGEN;
using DOCGEN.Generator;
using Model;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // Holds the new template's identity as text; it becomes VorlageNr below.
            string nr;
            using (SqlConnection conn = new SqlConnection(args[0]))
            {
                conn.Open();
                // The Word file is stored as Base64 text with type DOCX. Its identity is read on
                // the same connection before that connection closes.
                SqlCommand cmd = new SqlCommand("insert into vorlagen (anwendungstyp, vorlage) values (@typ, @vorlage)", conn);
                cmd.Parameters.AddWithValue("@typ", "DOCX");
                cmd.Parameters.AddWithValue("@vorlage", Convert.ToBase64String(File.ReadAllBytes(args[1])));
                cmd.ExecuteNonQuery();
                nr = new SqlCommand("select @@IDENTITY", conn).ExecuteScalar().ToString();
            }

            DocGen docgen = new DocGen(args[0]);
            docgen.GenDoc(new clsDocData
            {
                VorlageNr = nr,
                UseBELTATRA_Values = "True",
                DocValues = args.Skip(2).Select(a => a.Split(new[] { '=' }, 2))
                    .Select(a => new clsDocValue { TMBeginn = a[0], TMEnd = "", FieldName = a[0], Value = a[1] }).ToList()
            });
            // The generated document comes back as Base64 text and is decoded into the .docx file
            // written below.
            string dokument = new DocGenerator_from_BELTATRA(args[0]).Generate_Doc_BELTATRA(docgen.DokumentID);
            string datei = Path.GetFullPath("Dokument" + docgen.DokumentID + ".docx");
            File.WriteAllBytes(datei, Convert.FromBase64String(dokument));

            Console.WriteLine("Dokument " + docgen.DokumentID + ": " + datei);
            Console.WriteLine("Dateityp: " + new clsGetDoc(args[0]).get_doc_filetype(dokument));
            Logging.IntLogLevel = "Info";
            Logging.Info("Dokument erzeugt", "Example", datei);
        }
    }
}

// Stand-in for Syncfusion XlsIO: a workbook opens when the package holds xl/workbook.xml, else it throws.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel2007, Excel2010, Excel2013, Excel2016 }

    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(Stream stream);
    }

    public interface IWorkbook
    {
        ExcelVersion Version { get; }
    }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new Anwendung();

        class Anwendung : IApplication, IWorkbooks, IWorkbook
        {
            public IWorkbooks Workbooks => this;

            public ExcelVersion Version { get; private set; }

            // The version from the AppVersion that the writing program noted in docProps/app.xml.
            public IWorkbook Open(Stream stream)
            {
                // Like any reader of a stream, from its current position on.
                MemoryStream rest = new MemoryStream();
                stream.CopyTo(rest);
                using (ZipArchive zip = new ZipArchive(rest, ZipArchiveMode.Read))
                {
                    if (zip.GetEntry("xl/workbook.xml") == null)
                        throw new ArgumentException("No workbook in this package");
                    ZipArchiveEntry app = zip.GetEntry("docProps/app.xml");
                    string version = app == null ? "" : XDocument.Load(app.Open()).Root.Elements().FirstOrDefault(e => e.Name.LocalName == "AppVersion")?.Value ?? "";
                    switch (version.Split('.')[0])
                    {
                        case "14": Version = ExcelVersion.Excel2010; break;
                        case "15": Version = ExcelVersion.Excel2013; break;
                        case "16": Version = ExcelVersion.Excel2016; break;
                        default: Version = ExcelVersion.Excel2007; break;
                    }
                }
                return this;
            }
        }

        // The workbook is read into memory at once; there is nothing to release.
        public void Dispose()
        {
        }
    }
}

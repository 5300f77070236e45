/*
 * Tests that run without a database: Logging's filter by level and by user, and SynFWord's image
 * resizing. Geloggt writes a fresh GUID through the given call, flushes NLog and searches the log
 * file for it, so each check matches only its own entry. Logging's settings are static, and the
 * logging test sets them itself before each check.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Principal;
using BELTATRA_Logging;
using DOCGEN.Klassen;
using Xunit;

namespace DOCGEN.Tests
{
    public class OhneDatenbankTests
    {
        static bool Geloggt(Action<string> schreiben)
        {
            string text = Guid.NewGuid().ToString();
            schreiben(text);
            NLog.LogManager.Flush();
            string datei = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "beltatra.log");
            // OpenOrCreate with FileShare.ReadWrite allows reading while NLog holds the file and
            // still works before anything has been logged.
            using (StreamReader leser = new StreamReader(new FileStream(datei, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
            {
                string log = leser.ReadToEnd();
                // Any message that was logged must carry the origin and extra fields as "
                // Herkunft=Test Zusatz=Z1".
                Assert.True(!log.Contains(text) || log.Contains(text + " Herkunft=Test Zusatz=Z1"));
                return log.Contains(text);
            }
        }

        [Fact]
        public void Logging_nach_Level_und_Nutzer()
        {
            // With the levels "Error,Trace", Info is filtered out, and "*" admits any user. A
            // semicolon-separated list that contains the current Windows account name still logs;
            // "niemand" suppresses even Error.
            Logging.IntLogLevel = "Error,Trace";
            Logging.IntUserID = "*";
            Assert.True(Geloggt(t => Logging.Error(t, "Test", "Z1")));
            Assert.True(Geloggt(t => Logging.Trance(t, "Test", "Z1")));
            Assert.False(Geloggt(t => Logging.Info(t, "Test", "Z1")));
            Logging.IntUserID = "andere;" + WindowsIdentity.GetCurrent().Name;
            Assert.True(Geloggt(t => Logging.Error(t, "Test", "Z1")));
            Logging.IntUserID = "niemand";
            Assert.False(Geloggt(t => Logging.Error(t, "Test", "Z1")));
        }

        [Fact]
        public void ResizeImage_gibt_Bild_der_Groesse()
        {
            using (Bitmap bild = new Bitmap(40, 30))
                Assert.Equal(new Size(12, 7), new SynFWord().resizeImage(bild, new Size(12, 7)).Size);
        }
    }
}

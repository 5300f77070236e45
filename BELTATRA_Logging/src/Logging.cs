/*
 * Wraps one NLog logger in static methods. Each public method first asks DoLogging whether its
 * level, and optionally the current Windows user, is enabled by IntLogLevel and IntUserID. If so,
 * it stores the caller's origin and extra text in NLog's process-wide global diagnostics context
 * as "Herkunft" and "Zusatz", then writes the message. IntLogLevel must be set before anything is
 * written, because its empty default matches no level.
 */
using System;
using NLog;
using System.Security.Principal;

namespace BELTATRA_Logging
{
    public class Logging
    {
        /// <summary>
        /// All six methods share the logger named "BELTATRA", so NLog rules must target that name.
        /// </summary>
        private static readonly Logger Logger = NLog.LogManager.GetLogger("BELTATRA");
        public static string connectionstring { get; set; } = "";
        /// <summary>
        /// Holds the enabled level names as one string, matched by a case-sensitive substring test;
        /// for example "Info;Error" enables Info and Error while Debug stays off.
        /// </summary>
        public static string IntLogLevel { get; set; } = "";
        /// <summary>
        /// The value "*" turns the user filter off; any other value is searched for the current
        /// Windows account name.
        /// </summary>
        public static string IntUserID { get; set; } = "*";
        public static void Info(string message, string herkunft, string zusatz)
        {
            if (!DoLogging("Info")) return;
            // Both context values are set before the write so that layouts reading them show this
            // call's origin and extra text for this message.
            GlobalDiagnosticsContext.Set("Herkunft", herkunft);
            GlobalDiagnosticsContext.Set("Zusatz", zusatz);
            Logger.Info(message);
        }
        public static void Warning(string message, string herkunft, string zusatz)
        {
            if (!DoLogging("Warning")) return;
            GlobalDiagnosticsContext.Set("Herkunft", herkunft);
            GlobalDiagnosticsContext.Set("Zusatz", zusatz);
            Logger.Warn(message);
        }
        public static void Error(string message, string herkunft, string zusatz)
        {
            if (!DoLogging("Error")) return;
            GlobalDiagnosticsContext.Set("Herkunft", herkunft);
            GlobalDiagnosticsContext.Set("Zusatz", zusatz);
            Logger.Error(message);
        }
        public static void Fatal(string message, string herkunft, string zusatz)
        {
            if (!DoLogging("Fatal")) return;
            GlobalDiagnosticsContext.Set("Herkunft", herkunft);
            GlobalDiagnosticsContext.Set("Zusatz", zusatz);
            Logger.Fatal(message);
        }
        public static void Trance(string message, string herkunft, string zusatz)
        {
            // The level name checked here is "Trace", so IntLogLevel must contain "Trace" for this
            // method to write.
            if (!DoLogging("Trace")) return;
            GlobalDiagnosticsContext.Set("Herkunft", herkunft);
            GlobalDiagnosticsContext.Set("Zusatz", zusatz);
            Logger.Trace(message);
        }
        public static void Debug(string message, string herkunft, string zusatz)
        {
            if (!DoLogging("Debug")) return;
            GlobalDiagnosticsContext.Set("Herkunft", herkunft);
            GlobalDiagnosticsContext.Set("Zusatz", zusatz);
            Logger.Debug(message);
        }
        /// <summary>
        /// Ist für den aktuellen Windwos-Nutzer und das Loglevel Logging angesagt?
        /// </summary>
        /// <param name="Loglevel">"Info", "Warning", "Error", "Fatal", "Trace", "Debug"</param>
        private static bool DoLogging(string Loglevel)
        {
            if (IntUserID != "*")                                                   // Userbezogenes Logging eingeschaltet
            {
                if (IntUserID.Contains(WindowsIdentity.GetCurrent().Name)) // Aktueller Windows-User muss in der Liste sein
                    if (IntLogLevel.Contains(Loglevel)) return true;                // Loglevel der Message muss in der Liste sein
            }
            else
            {
                if (IntLogLevel.Contains(Loglevel)) return true;
            }
            // Reached when the level, or the user under an active user filter, was not found.
            return false;
        }
    }
}

/*
 * Writes messages to the Windows event log under a fixed source. A static constructor registers
 * that source, with its own log, once per process before any write. Each Write method posts one
 * entry with a fixed type and ID and swallows every failure, so logging never throws into the
 * caller.
 */
using System;
using System.Diagnostics;
using System.Security;

namespace Evritra.EvritraPatchUtility.Util.Logging
{
    class EventLogger
    {
        const string Source = "Evritra Patch Utility";
        const string LogName = "Evritra-Evritra Patch Utility/Admin";
        /// <summary>
        /// Exception and error entries share the Error type, so these IDs are what tell them apart
        /// in the log.
        /// </summary>
        const int ExceptionID = 1;
        const int ErrorID = 2;
        const int WarningID = 3;
        const int AuditSuccessID = 4;
        const int AuditFailureID = 5;

        static EventLogger()
        {
            try
            {
                // Registering a source usually needs administrator rights; a failure here is sent
                // to DebugLogger, and later writes may then fail and be ignored.
                if (!EventLog.SourceExists(Source))
                {
                    EventLog.CreateEventSource(Source, LogName);
                }
            }
            catch (SecurityException e)
            {
                // SecurityException arises when the check cannot read every event log; it is
                // logged the same way as any other failure.
                DebugLogger.WriteException(e);
            }
            catch (Exception e)
            {
                DebugLogger.WriteException(e);
            }
        }

        /// <summary>
        /// Write exception log
        /// </summary>
        /// <param name="description">log message</param>
        public static void WriteException(string description)
        {
            try
            {
                EventLog.WriteEntry(Source, description, EventLogEntryType.Error, ExceptionID);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Write error log
        /// </summary>
        /// <param name="description">log message</param>
        public static void WriteError(string description)
        {
            try
            {
                EventLog.WriteEntry(Source, description, EventLogEntryType.Error, ErrorID);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Write warning log
        /// </summary>
        /// <param name="description">log message</param>
        public static void WriteWarning(string description)
        {
            try
            {
                EventLog.WriteEntry(Source, description, EventLogEntryType.Warning, WarningID);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Write info log.
        /// </summary>
        /// <param name="description">log message</param>
        public static void WriteInfo(string description)
        {
            try
            { 
                // No event ID is passed, so information entries get ID 0.
                EventLog.WriteEntry(Source, description, EventLogEntryType.Information);
            }
            catch
            {
                // ignore
            }
        }
    }
}

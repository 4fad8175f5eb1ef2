/*
 * Writes severity-tagged CSV lines to one log file per logger instance, and offers static helpers
 * that read or change per-application logging switches and folders through EVLATRORegistry. A
 * caller opens the log with OpenLog, writes through Log or one of its wrappers, which all funnel
 * into Log(string, Severity), and ends with CloseLog. Opening, writing and closing all run under
 * one lock that guards the shared writer, cached file path and message counter. Because that lock
 * is reentrant, Log can close, reopen and write to the file during rotation while it already holds
 * it.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Reflection;

using NetFwTypeLib;

namespace NorlaTor
{
    /// <summary>
    /// Each member takes the numeric value of the matching NET_FW_RULE_DIRECTION_ constant from the
    /// Windows Firewall interop library, so casting between the two enums keeps the same number.
    /// </summary>
    public enum EvlatroFirewallRuleDirection
    {
        [Obsolete("This value is used for boundary checking only and is not valid for application programming.")]
        Max = (int)NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_MAX,
        In = (int)NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN,
        Out = (int)NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT
    }

    /// <summary>
    /// Log writes the member name itself, for example INFORMATION, into the Type column.
    /// </summary>
    public enum Severity { ERROR, EXCEPTION, INFORMATION, WARNING };

    public class CSLogger
    {
        /// <summary>
        /// Guards m_SW, m_strLogFilePath and m_iMsgCnt across threads; being a Monitor lock it is
        /// reentrant, which the rotation inside Log relies on when it calls CloseLog, OpenLog and
        /// LogInfoMsg.
        /// </summary>
        private object m_LockObject = new object();

        /// <summary>
        /// OpenLog overwrites this with the value from EVLATRORegistry, and rotation reopens the
        /// log, so a value from SetMaxLogSize_MB only holds from after the open until the next
        /// rotation.
        /// </summary>
        private int m_iMaxLogSize_MB = 20;

        /// <summary>
        /// The size is checked only once the counter exceeds this, so the file length is read once
        /// per batch of writes rather than on every line.
        /// </summary>
        private int m_iMaxMsgCntBeforeSizeCheck = 20;

        /// <summary>
        /// Null means the log is closed: OpenLog sets it, while CloseLog and a failed open clear
        /// it.
        /// </summary>
        private StreamWriter m_SW;

        // A private member for the logger resources.
        private static ResourceManager m_pLoggerResources;

        // this one is used in innards for log file size checking.
        private int m_iMsgCnt;

        // A member for caching our log file name for a performance optimization.
        private string m_strLogFilePath = "";
        /// <summary>
        /// Lazily builds a ResourceManager for the embedded resources with base name
        /// CSLogger.CSLogger in this assembly and looks pName up there; the manager is static, so
        /// every logger instance shares it.
        /// </summary>
        public static string GetResourceString(string pName)
        {
            if (m_pLoggerResources == null)
            {
                m_pLoggerResources = new ResourceManager("CSLogger.CSLogger", Assembly.GetExecutingAssembly());
            }
            string strValue = "Error";
            if (m_pLoggerResources != null)
            {
                strValue = m_pLoggerResources.GetString(pName);
            }

            return strValue;
        }

        /// <summary>
        /// Sets the flag to enable logging.
        /// </summary>
        /// <returns></returns>
        public static bool EnableLogging(EVLATRORegistry.SupportLogsApp eApplication)
        {
            // Returns whatever EVLATRORegistry reports for storing the flag; Log never reads this
            // setting, so writing depends only on whether the log is open.
            return EVLATRORegistry.SetSupportLogsEnabled(eApplication, true);
        }

        public static bool IsLoggingEnabled(EVLATRORegistry.SupportLogsApp eApplication)
        {
            return EVLATRORegistry.IsSupportLogsEnabled(eApplication);
        }

        /// <summary>
        /// Disables logging to a file
        /// </summary>
        /// <returns></returns>
        public static bool DisableLogging(EVLATRORegistry.SupportLogsApp eApplication)
        {
            return EVLATRORegistry.SetSupportLogsEnabled(eApplication, false);
        }

        /// <summary>
        /// Writes the new value to the registry
        /// to override the default directory where log files should be written.
        /// </summary>
        /// <param name="strDir"></param>
        /// <returns></returns>
        public static bool UpdateLogDirectory(EVLATRORegistry.SupportLogsApp eApplication, string strDir)
        {
            // Only the stored setting changes; an open log keeps writing to its cached path until
            // it is closed and opened again.
            return EVLATRORegistry.SetSupportLogDirectory(eApplication, strDir);
        }

        /// <summary>
        /// Get the fully qualified name of the default log file.
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public static bool GetLogFileNameWithPath(EVLATRORegistry.SupportLogsApp eApplication, out string strFilePath)
        {
            // Builds the path without opening anything; OpenLog(eApplication) uses the same call
            // to find its file.
            return EVLATRORegistry.CreateLogFilePath(eApplication, out strFilePath);
        }

        public static bool GetLogDirectory(EVLATRORegistry.SupportLogsApp eApplication, out string strDirectory)
        {
            return EVLATRORegistry.GetSupportLogDirectory(eApplication, out strDirectory);
        }

        public void SetMaxLogSize_MB(int iVal)
        {
            // Zero or negative values are ignored and the previous limit stays in force.
            if (iVal <= 0)
            {
                return;
            }

            m_iMaxLogSize_MB = iVal;
        }

        /// <summary>
        /// Overloaded version of OpenLog(string strFilePath, bool bAppend) that internally creates the log file path
        /// to get the log file name.
        /// </summary>
        /// <returns></returns>
        public bool OpenLog(EVLATRORegistry.SupportLogsApp eApplication)
        {
            string strFilePath = "";
            // A failed path lookup returns false before any directory or file is touched.
            bool bOK = EVLATRORegistry.CreateLogFilePath(eApplication, out strFilePath);
            if (!bOK)
            {
                // Just always fail out.
                return false;
            }

            // Always opens with bAppend false, so an existing file at that path is overwritten and
            // starts with a fresh header line.
            return OpenLog(strFilePath, false);
        }

        /// <summary>
        /// Opens the log file, possibly overwriting an existing log file.  bAppend is false, then pre-existing versions
        /// of the file are overwritten.  If the file does not exists, it is created.  The full path
        /// to the log file is passed in to this routine, normally by calling GetLogFileNameWithPath().
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public bool OpenLog(string strFilePath, bool bAppend)
        {
            lock (m_LockObject)
            {
                // A second OpenLog keeps the file already open, even if strFilePath names another
                // one, and still reports success.
                if (m_SW != null)
                {
                    // Log is already open, do nothing.
                    return true;
                }

                // Does directory exist?
                string strDir = Path.GetDirectoryName(strFilePath);

                // CreateDirectory also creates any missing parent folders; a failure is reported
                // as false rather than thrown.
                if (!Directory.Exists(strDir))
                {
                    try
                    {
                        Directory.CreateDirectory(strDir);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                try
                {
                    // With bAppend false StreamWriter truncates an existing file; with true it
                    // appends and no header is written, so new lines follow whatever the file
                    // already holds.
                    m_SW = new StreamWriter(strFilePath, bAppend);
                    if (!bAppend)
                    {
                        m_SW.WriteLine("Timestamp,ThreadId,Type,Message");  // the column title line, a csv file format thing.
                    }

                    // cache this value for use later by the log message writing innards routine.
                    m_strLogFilePath = strFilePath;

                    // Restarts the size-check batch for the newly opened file.
                    m_iMsgCnt = 0;  // initialize to zero.

                    // Note that this value is really just a starting point.  This value can get changed in the code of our Log routine,
                    // but we don't want to force an existing program to have to do a bunch of changes of its own.
                    m_iMaxLogSize_MB = EVLATRORegistry.RecoveryMgr_GetMaxSupportLogSize_MB();
                }
                catch (Exception)
                {
                    m_SW = null;
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Closes the log file.  
        /// </summary>
        /// <returns></returns>
        public bool CloseLog()
        {
            lock (m_LockObject)
            {
                if (m_SW != null)
                {
                    try
                    {
                        // Close flushes any buffered text and releases the file handle.
                        m_SW.Close();
                    }
                    catch (Exception)
                    {
                        m_SW = null;
                        return false;
                    }
                    finally
                    {
                        // Runs whether or not Close threw, so the logger always ends up closed and
                        // OpenLog can open it again.
                        m_SW = null;
                    }
                }

            }
            return true;
        }

        public bool IsLogOpen()
        {
            if (m_SW != null)
            {
                // log is open.
                return true;
            }

            // log is not open.
            return false;
        }

        /// <summary>
        /// Attempts to write the message to the log file.
        /// </summary>
        /// <param name="pMessage"></param>
        /// <returns></returns>
        public LoggerResult Log(string pMessage, Severity pSeverity)
        {
            lock (m_LockObject)
            {
                // Writing before OpenLog is reported through the returned result, not by an
                // exception.
                if (m_SW == null)
                {
                    return new LoggerResult(false, GetResourceString("ErrMsg_LogFileNotOpen"));
                }

                try
                {
                    // Look up thread id.
                    Thread pCurrentThread = Thread.CurrentThread;

                    // Name is null for threads that were never named, which the check below treats
                    // like an empty name.
                    string strThreadName = pCurrentThread.Name;

                    // First, the Thread Id.
                    string strThreadIdLine = pCurrentThread.ManagedThreadId.ToString();

                    // Now append thread name, if any.
                    if (!String.IsNullOrEmpty(strThreadName))
                    {
                        // Example: managed thread 7 named Worker gives the column value 7
                        // (Worker), while an unnamed thread gives just 7.
                        strThreadIdLine = strThreadIdLine + " (" + strThreadName + ")";
                    }

                    // A timestamp is added to each log file entry to facilitate easier reading and possible log
                    // file consolidation/sorting by those that receive the log files.
                    string strLine = "\"" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "\", " + strThreadIdLine + ", " + pSeverity + ", " + pMessage;
                    // Fields are the quoted timestamp, thread, severity name and the message as
                    // given, joined by a comma and a space in the same order as the header
                    // columns.
                    m_SW.WriteLine(strLine);
                    // Flushing after every line makes each entry reach the file before Log returns
                    // and keeps the length that FileInfo reads current for the size check.
                    m_SW.Flush();

                    ++m_iMsgCnt;
                    // With the default of 20 and a counter that starts at 0 after OpenLog, the
                    // first check runs on the 21st write, and after each reset another 21 writes
                    // pass before the next one.
                    if (m_iMsgCnt > m_iMaxMsgCntBeforeSizeCheck)
                    {
                        // Check log file size, reopen it.
                        m_iMsgCnt = 0;

                        // The 1024L literals make the product a long, so it cannot wrap: 20 MB
                        // gives 20,971,520 bytes, while 4096 MB gives 4,294,967,296, which the cap
                        // below lowers to 2,147,483,647.
                        long iVal = m_iMaxLogSize_MB * 1024L * 1024L;
                        if (iVal > Int32.MaxValue)
                        {
                            // MB value is so large that it would overflow!  Set value to the max of a positive signed 32 integer (2GB)
                            iVal = Int32.MaxValue;
                        }
                        // Uses the path cached by OpenLog, so the check measures the file the
                        // writer actually has open.
                        System.IO.FileInfo fi = new System.IO.FileInfo(m_strLogFilePath);
                        if (fi.Length > iVal)
                        {
                            // We need to rotate the file...
                            CloseLog();
                            // Reopening the same path with bAppend false truncates it, so earlier
                            // entries are discarded rather than moved to another file.
                            bool bOK = OpenLog(m_strLogFilePath, false);
                            // The nested LogInfoMsg call re-enters this lock and becomes the first
                            // counted message of the new file.
                            if (bOK)
                            {
                                // Write a message about log file being rolled over!
                                // The line after will be continuation of the log as it was before.
                                LogInfoMsg("Log file rollover");
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // Any failure during the write or the size check comes back in the result with
                    // the exception's stack trace and message instead of being thrown.
                    return new LoggerResult(false, GetResourceString("ErrMsg_CouldNotWriteToLogFile"), x);
                }

                return new LoggerResult();
            }
        }


        /// <summary>
        /// This method is just a wrapper for the normal Log method with Severity set to INFORMATION.
        /// </summary>
        /// <param name="pMessage"></param>
        /// <returns></returns>
        public LoggerResult LogInfoMsg(string pMessage)
        {
            return Log(pMessage, Severity.INFORMATION);
        }


        /// <summary>
        /// This method is just a wrapper for the normal Log method with Severity set to ERROR.
        /// </summary>
        /// <param name="pMessage"></param>
        /// <returns></returns>
        public LoggerResult LogErrorMsg(string pMessage)
        {
            return Log(pMessage, Severity.ERROR);
        }

        /// <summary>
        /// Logs an exception preceded by an introduction line.
        /// </summary>
        /// <param name="pMessage"></param>
        /// <returns></returns>
        public LoggerResult Log(string msg, System.Exception pException)
        {
            // pException must not be null, since GetType would throw before anything is logged.
            string strExceptionType = pException.GetType().ToString();

            // Print a header for the exception, to begin with.
            string strBuf = msg + "\r\n" + "Exception Type: " + strExceptionType + "\r\nMessage: " + pException.Message + "Stack:...\r\n" + pException.StackTrace;

            // The embedded line breaks stay inside a single entry, so one exception spans several
            // lines of the file under one timestamp.
            return Log(strBuf, Severity.EXCEPTION);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        /// <param name="pMessage"></param>
        /// <returns></returns>
        public LoggerResult Log(System.Exception pException)
        {
            // pException must not be null for the same reason as in the overload above.
            string strExceptionType = pException.GetType().ToString();

            // Print a header for the exception, to begin with.
            string strBuf = "Exception Type: " + strExceptionType + "\r\nMessage: " + pException.Message + "Stack:...\r\n" + pException.StackTrace;

            return Log(strBuf, Severity.EXCEPTION);
        }

        /// <summary>
        /// Logs a LoggerResult, and includes the preceding message.
        /// </summary>
        /// <param name="pMessage"></param>
        /// <param name="pLoggerResult"></param>
        /// <returns></returns>
        public LoggerResult Log(string msg, LoggerResult pLoggerResult, Severity pSeverity)
        {
            // pLoggerResult must not be null; its ToString places all three of its fields on the
            // line after msg.
            string strBuf = msg + "\r\n" + pLoggerResult.ToString();

            return Log(strBuf, pSeverity);
        }

        /// <summary>
        /// Logs a message that includes information about the method that crated the logger call.  The most common
        /// usage would be passing the second parameter as 1 so that the logger can print the method name of the
        /// code that created the logger call.  This method name is then pre-pended to the message.
        /// </summary>
        /// <param name="pMessage"></param>
        /// <param name="pStackFrameIndex"></param>
        /// <param name="pSeverity"></param>
        /// <returns></returns>
        public LoggerResult LogWithStackFrameInfo(string pMessage, int pStackFrameIndex, Severity pSeverity)
        {
            // Create a StackFrame object with the STackFrameIndex passed in 1, the immediate caller of this function.
            StackFrame stackFrame = new StackFrame(pStackFrameIndex);

            // The index counts frames to skip from this method: called with 1 from method Foo in
            // class Bar, the entry reads Bar::Foo followed by the message, while 0 would name
            // CSLogger::LogWithStackFrameInfo.
            string strMethodName = stackFrame.GetMethod().Name;

            MethodBase methodBase = stackFrame.GetMethod();
            string strClassName = methodBase.DeclaringType.Name;

            // Pad the supplied message
            string strBuf = String.Format("{0}::{1} {2}", strClassName, strMethodName, pMessage);

            // The entry carries whatever severity the caller passes.
            return Log(strBuf, pSeverity);
        }


    };
}

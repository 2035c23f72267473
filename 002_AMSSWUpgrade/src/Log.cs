/*
 * Writes timestamped lines to one log file through a trace listener that all the static methods
 * share. InitializeLog has to run before the first write. Every write flushes at once, so lines
 * reach disk even if the process ends abruptly. When a write throws, Info and the string form of
 * WriteExceptionLog rebuild the listener with a forced initialization. The two Exception forms
 * fall back to that string form instead, and a failure of initialization itself can only reach the
 * console.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Reflection;
using System.IO;


namespace AMSSWUpgrade
{
    class Log
    {
        #region Variables
        
        /// <summary>
        /// Null until InitializeLog succeeds, so a write before that throws and leads to a forced
        /// initialization.
        /// </summary>
        public static System.Diagnostics.TextWriterTraceListener LogListener;
        private static string FileName;
        /// <summary>
        /// Set only after the listener is attached, so a failed initialization is tried again on
        /// the next unforced call.
        /// </summary>
        private static bool initialized = false;
        #endregion

        #region Public Functions
        /*
         *Initiallize the Debug Log
         */
        public static bool InitializeLog(Boolean forceInitialize = false)
        {
            Boolean success = true;
            try
            {
                //don't initialize if laready done
                if (!forceInitialize && initialized)
                {
                    return success;
                }
                //Get the name of the current executable
                FileName = Assembly.GetExecutingAssembly().GetName().Name;
                string FilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"LANLETRA\Manageability");
                //Create directory if the directory not exists.
                if (!Directory.Exists(FilePath))
                {
                   Directory.CreateDirectory(FilePath);
                }

                //Release the listener of an earlier initialization
                if (LogListener != null)
                {
                    // Detaching before disposing keeps Trace from writing through a closed
                    // listener when initialization is forced again.
                    System.Diagnostics.Trace.Listeners.Remove(LogListener);
                    LogListener.Dispose();
                }

                //Create a new file for debug log
                LogListener = new System.Diagnostics.TextWriterTraceListener(System.IO.Path.Combine(FilePath, FileName + ".log"));

                //Attach the listener
                System.Diagnostics.Trace.Listeners.Add(LogListener);
                initialized = true;
            }
            catch (Exception e)
            {
                //The log itself failed, so only the console can tell
                ConsoleWriteLine("Exception :" + e.Message);
                success = false;
             }
            return success;
        }

        public static void WriteExceptionLog(Exception exception)
        {
            try
            {
                // Message and stack trace go out joined with no separator, timestamp or thread id.
                LogListener.WriteLine("ExceptionError: " + exception.Message + exception.StackTrace);
                LogListener.Flush();
            }
            catch (Exception ex)
            {
                // The string form then tries the listener again and re-initializes it if that
                // write fails too.
                WriteExceptionLog("Exception :" + ex.Message);
            }
        }


        public static void WriteExceptionLog(string logstring)
        {
            try
            {
                // Line layout: invariant date and time, a colon, three-digit milliseconds, the
                // managed thread id in brackets, then the tag and the text.
                LogListener.WriteLine(DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo) + ":" + DateTime.Now.ToString("fff ") + " [" + Thread.CurrentThread.ManagedThreadId + "] " + "[Exception] " + " " + logstring);
                LogListener.Flush();
            }
            catch (Exception)
            {
                //Restart the logs
                InitializeLog(true);
            }
        }

        public static void ConsoleWriteLine(string logstring)
        {
            Console.WriteLine(DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo) + ":" + DateTime.Now.ToString("fff ") + logstring);
        }

        /// <summary>
        /// Discards its text, so every Debug call writes nothing.
        /// </summary>
        public static void Debug(string logstring)
        {
        }

        public static void Info(string logstring)
        {
            try
            {
                // Same layout as the exception line, tagged Release instead.
                LogListener.WriteLine(DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo) + ":" + DateTime.Now.ToString("fff ") + " [" + Thread.CurrentThread.ManagedThreadId + "] " + "[Release] " + " " + logstring);
                LogListener.Flush();
            }
            catch (Exception)
            {
                //Restart the logs
                InitializeLog(true);
            }
        }

        public static void exception(Exception exception)
        {
            try
            {
                LogListener.WriteLine("ExceptionError: " + exception.Message + exception.StackTrace);
                LogListener.Flush();
            }
            catch(Exception ex)
            {
                WriteExceptionLog("Exception :" + ex.Message);
            }
        }

        #endregion
    }
}

using System;
using System.Linq;
using System.IO;

namespace RSyncTray
{
    public class LogWriter
    {
        /// <summary>
        /// Makes sure the trace file exists and writes a header with the time and user name only
        /// when the file is new. It needs App.user to be set; any failure is ignored.
        /// </summary>
        public static void CreateCurrentDayLog()
        {
            try
            {
                StreamWriter logWriter;
                if (Directory.Exists(LogLocation) == true)
                {
                    if (File.Exists(LogLocation + logFilename) == true)
                    {
                        logWriter = File.AppendText(LogLocation + logFilename);
                    }
                    else
                    {
                        logWriter = File.CreateText(LogLocation + logFilename);
                        logWriter.WriteLine(" Brivedor Vault Trace for " + System.DateTime.Now.ToString() + " UserName : " + App.user.username);
                    }
                }
                else
                {
                    Directory.CreateDirectory(LogLocation);
                    logWriter = File.CreateText(LogLocation + logFilename);
                    logWriter.WriteLine(" Brivedor Vault Trace for " + System.DateTime.Now.ToString() + " UserName : " + App.user.username);
                }

                logWriter.Close();

            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// This is a single file shared by all users of the machine, under the app data folder
        /// without a user name. The user name is what the per-user log lists use.
        /// </summary>
        static string LogLocation = PathOfConfigFiles.ApplicationdataFolderWithOutUsername() + "Log\\";//since this will be mostly used from class methods.
        static string logFilename = "VaultTrayTrace.txt";

        /// <summary>
        /// Serialises writers so that trimming and appending cannot interleave between threads.
        /// </summary>
        public static object logLock = new object();

        public static void MakeLogEntry(string Message)
        {
            
            try
            {
                lock (logLock)
                {
                    // While no user is logged in, messages are dropped, not queued.
                    if ((App.user != null) && (App.user.username != null))// if user credentials are availabe then only make log
                    {
                        if (File.Exists(LogLocation + logFilename) == true)
                        {

                            FileInfo file = new FileInfo(LogLocation + logFilename);

                            // Above 3 MB, only the oldest 10 lines are dropped before each append,
                            // so the file stays close to the limit instead of shrinking well below
                            // it. Each trim rewrites the whole file.
                            if (file.Length > 3145728)// 3MB
                            {
                                // Drop the first 10 lines of the log file
                                string[] lines = System.IO.File.ReadAllLines(LogLocation + logFilename).Skip(10).ToArray();

                                System.IO.File.WriteAllLines(LogLocation + logFilename, lines);
                            }

                            StreamWriter logWriter = File.AppendText(LogLocation + logFilename);

                            logWriter.WriteLine(Message);

                            logWriter.Close();

                        }
                        else
                        {
                            Directory.CreateDirectory(LogLocation);

                            StreamWriter logWriter = File.CreateText(LogLocation + logFilename);

                            logWriter.WriteLine(Message);

                            logWriter.Close();
                        }
                    }
                }
                
            }
            catch (Exception)
            {

            }
        }
    }
}

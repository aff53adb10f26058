/*
 * Runs one of two Windows backup jobs, chosen by the first command-line argument, and logs its
 * progress to a text file under a base folder given on the command line. With "0" it passes a path
 * and a reference file to the CalmeFen AdvBackupInterfaces Exchange backup call, then polls a
 * status file until that file reports completion. With "1" it runs diskshadow on a script file and
 * logs the tool's output. Each branch sets m_sLogPath before its first Log call, and Log depends
 * on that value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CalmeFen;

namespace AdvBackup
{
    enum anyCPUcmd
    {
        ex_server_backup = 0,
        disk_shadow = 1
    }

    class Program
    {
        /// <summary>
        /// Set in each command branch before any Log call, because File.AppendText throws on a null
        /// path.
        /// </summary>
        private static String m_sLogPath;

        static void Main(string[] args)
        {
            string cmd;
            // Without arguments nothing is logged, because the log path only comes from a later
            // argument.
            if (args.Length >= 1)
            {
                cmd = args[0];
            }
            else
            {
                return;
            }

            if (cmd.Equals("0"))
            {
                String sPath, sRefFile, sLogFile, sOBBaseFolder;
                // The expected order is command, path, reference file, status log file and base
                // folder; fewer than five arguments returns silently.
                if (args.Length >= 5)
                {
                    sPath = args[1];
                    sRefFile = args[2];
                    sLogFile = args[3];
                    sOBBaseFolder = args[4];
                }
                else
                {
                    return;
                }
                
                // Built by plain concatenation, so a base folder of "C:\OB" gives
                // "C:\OB\Log\AdvBackup.txt"; the Log folder must already exist or File.AppendText
                // throws.
                m_sLogPath = sOBBaseFolder + "\\Log\\AdvBackup.txt";
                
                try
                {
                    Log(sPath);
                    Log(sRefFile);
                    Log(sLogFile);
                    Log(sOBBaseFolder);
                    
                    AdvBackupInterfaces p = new AdvBackupInterfaces();
                    Log("Before calling  BackupExchangeServer.");

                    // The return of this call is not taken as completion; the polling loop below
                    // does the waiting.
                    p.BackupExchangeServer(sPath, sRefFile);
                    
                    Log("After calling  BackupExchangeServer.");

                    // Fixed 10-second pause before the first status check.
                    Thread.Sleep(10000);
                    
                    // Completion is found only when the backup log's text contains "completed" in
                    // any case; the back end writes "completed error" there when the backup fails,
                    // so that ends the wait as well. There is no timeout, so the process waits
                    // forever if the file named is not the back end's status file.
                    bool bCompleted = false;
                    do
                    {
                        if (File.Exists(sLogFile))
                        {
                            var sText = File.ReadAllText(sLogFile);
                            if (sText.ToLower().Contains("completed"))
                                bCompleted = true;
                        }
                        // Polls every 5100 ms, re-reading the whole log file each time.
                        Thread.Sleep(5100);
                    } while (!bCompleted);
                    
                    Log("End...");
                }
                catch (Exception e)
                {
                    Log("Exception: while backup exchange server. msg: " + e.Message);
                }

            }
            else if (cmd.Equals("1"))
            {
                String sOBBaseFolder, sRefFile;
                // Fewer than three arguments returns silently, and any first argument other than
                // "0" or "1" does nothing.
                if (args.Length >= 3)
                {
                    sOBBaseFolder = args[1];
                    sRefFile = args[2];
                }
                else
                {
                    return;
                }
                
                m_sLogPath = sOBBaseFolder + "\\Log\\Log.txt";
                
                try
                {
                    // Quotes are stripped from the script path and it is wrapped in one pair
                    // again, so "C:\My Scripts\a.dsh" reaches diskshadow as a single -s argument.
                    var procStartInfo = new ProcessStartInfo("diskshadow", "-s \"" + sRefFile.Replace("\"", "") + "\"");
                    procStartInfo.RedirectStandardOutput = true;
                    procStartInfo.UseShellExecute = false;
                    procStartInfo.CreateNoWindow = false;
                    var proc = new Process();
                    proc.StartInfo = procStartInfo;
                    proc.Start();
                    // ReadToEnd blocks until diskshadow closes its output, which makes this the
                    // wait for the run; this needs RedirectStandardOutput set and UseShellExecute
                    // turned off.
                    string result = proc.StandardOutput.ReadToEnd();
                    Log("Cmd output: %s" + result);
                }
                catch (Exception e)
                {
                    Log("Exception: while running diskshadow. msg: " + e.Message);
                }
            }

        }

        /// <summary>
        /// Opens the file, appends one timestamped line and closes it on each call, so nothing
        /// stays open between calls; the timestamp uses the current culture's format.
        /// </summary>
        private static void Log(String sData)
        {
            StreamWriter log = File.AppendText(m_sLogPath);
            try
            {
                log.WriteLine(DateTime.Now.ToString() + ": " + sData);
            }
            finally
            {
                log.Close();
            }
        }
    }
}

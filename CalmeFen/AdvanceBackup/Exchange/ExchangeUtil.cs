/*
 * Starts helper executables with no window and waits for them to exit, and writes a path into an
 * ini profile. Both static methods catch every exception and trace it through
 * CalmeFen.Util.VaultPluginTrace instead of throwing. A caller therefore learns of a failure only
 * from files the helper leaves behind, or from the trace. The helper's console output is read and
 * thrown away.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;


namespace AdvanceBackup.Exchange
{
    public class ExchangeUtil
    {
        /// <summary>
        /// Stores the given path under APIEXCHANGE in IBCOMMON\brivedor.ini under the local path.
        /// Failures are only traced.
        /// </summary>
        public static void WriteDestinationAndVersion(string Path)
        {
            try
            {
                string sIniFile = "brivedor.ini";
                string sCommon = "IBCOMMON";
                string sBriveDor = "BriveDor";
                string IBLocalpath = CalmeFen.Util.GetLocalPath();
                // local_Path is the directory of the executing assembly with any trailing
                // backslash removed; IBLocalpath comes from CalmeFen.Util.GetLocalPath.
                string local_Path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location).TrimEnd('\\');
                CalmeFen.Util oUtility = new CalmeFen.Util(IBLocalpath, local_Path);
                oUtility.WriteUserProfile(IBLocalpath, String.Format("\\{0}\\{1}", sCommon, sIniFile), sBriveDor, "APIEXCHANGE", Path);
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeUtil.WriteDestinationAndVersion:" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs Executepath directly with sCmdLine as its arguments, with no shell, no window and
        /// no error dialog, and blocks until the child exits. A missing executable or failed start
        /// is traced here and not rethrown, so the caller continues as if the run had finished.
        /// </summary>
        public static void ShellExecuteforSQlExchange(string Executepath, string sCmdLine)
        {
            try
            {
                ProcessStartInfo psiExchange = new ProcessStartInfo(Executepath, sCmdLine);
                psiExchange.UseShellExecute = false;
                psiExchange.ErrorDialog = false;
                psiExchange.CreateNoWindow = true;
                // Output is redirected and read to its end, so output larger than the pipe buffer
                // cannot stall the child while this loop waits.
                psiExchange.RedirectStandardOutput = true;
                // Disposing the Process only releases this side's handle; by then the loop below
                // has seen the child exit.
                using (Process pExchange = Process.Start(psiExchange))
                {
                    StreamReader srExchange = pExchange.StandardOutput;
                    // ReadToEnd returns only once the child closes its standard output, and the
                    // text is discarded.
                    srExchange.ReadToEnd();
                    // The output stream can close before the process ends, so HasExited is polled;
                    // the 1 ms sleep yields the thread between checks.
                    do
                    {
                        Thread.Sleep(1);
                    } while (!pExchange.HasExited);
                }
            }
            catch (Exception ex)
            {
                CalmeFen.Util.VaultPluginTrace("Error in ExchangeUtil.ShellExecuteforSQlExchange:" + ex.ToString());
            }
        }
    }
}

/*
 * Stores backup schedules, job settings and backup-set lists as small XML files and reads them
 * back. Most writers fill a DataSet named "Vault" with single-row DataTables and call WriteXml.
 * The matching readers reload with ReadXml and pick cells by table and column index, so table and
 * column order must stay in step on both sides. Next-run text of the form
 * year:month:day:hour:minute:second is turned into 12-hour display strings. The backup-set status
 * file is rewritten in full after each add or delete, and the static day and time fields hold what
 * XMLWrite last saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.Linq;
using Loya.Dameer;

namespace RSyncTray
{
    /// <summary>
    /// Only static members: every method opens, writes or parses its file anew on each call, so
    /// nothing is cached between calls apart from the nine public static fields that XMLWrite sets.
    /// </summary>
    public class XMLINFO
    {
        /// <summary>
        /// Per-day flags from the last XMLWrite call, Monday first. XMLWrite leaves them unchanged
        /// when its list does not hold exactly seven items, so a later call writes the older values
        /// again. CurrentScheduleDate declares locals with the same names and reads those, not
        /// these fields.
        /// </summary>
        public static string Monday = string.Empty;
        public static string Tuesday = string.Empty;
        public static string Wednesday = string.Empty;
        public static string Thursday = string.Empty;
        public static string Friday = string.Empty;
        public static string Saturday = string.Empty;
        public static string Sunday = string.Empty;
        /// <summary>
        /// Start and cutoff times from the last XMLWrite call. Unlike the day fields they are
        /// overwritten on every call, so leaving out the optional arguments stores empty strings.
        /// </summary>
        public static string StartTime = string.Empty;
        public static string CutOfTime = string.Empty;

        public static void SetServicePermissions()
        {
            try
            {
                var commndsForAccess = "/service AllaRiaService " + "/grant=" + Environment.MachineName +
                                        "\\" + Environment.UserName + "=TO";
                LogWriter.MakeLogEntry("[Info][ " + DateTime.Now.ToString() + " ] [SetServicePermissions- Command] [ " + commndsForAccess + " ]");
                ProcessStartInfo procInfoAccess = new ProcessStartInfo();
                // Redirecting standard output requires UseShellExecute to be false; with both set,
                // the tool's text can be read back below and written to the log.
                procInfoAccess.RedirectStandardOutput = true;
                procInfoAccess.UseShellExecute = false;
                procInfoAccess.FileName = "subinacl.exe";
                procInfoAccess.Arguments = commndsForAccess;
                procInfoAccess.CreateNoWindow = true;
                procInfoAccess.Verb = "runas";
                Process procAccess = new Process { StartInfo = procInfoAccess };
                procAccess.Start();
                // ReadToEnd blocks until the tool closes its output stream, so the method does not
                // return before the tool has finished writing.
                string resultAccess = procAccess.StandardOutput.ReadToEnd();
                LogWriter.MakeLogEntry("[Info][ " + DateTime.Now.ToString() + " ] [SetServicePermissions] [ " + resultAccess + " ]");
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [SetServicePermissions] [ " + ex.ToString() + " ]");
            }
        }

        /// <summary>
        /// File.Exists returns false instead of throwing for null, empty or malformed paths and for
        /// files the caller cannot see. The result is therefore false in those cases as well as for
        /// a missing file.
        /// </summary>
        public static bool IsXMLFileExist(string strFilePath)
        {
            bool bXMLReturn = false;
            try
            {
                if (File.Exists(strFilePath))
                {
                    bXMLReturn = true;
                }
            }
            catch(Exception)
            {
                
            }
            return bXMLReturn;
        }

        /// <summary>
        /// Writes the schedule file: a Time table with StartTime and CutoffTime, then a Days table
        /// with seven day columns, each in a single row under the Vault root. The two-argument
        /// XMLRead reads Tables[0] as times and Tables[1] as days, which depends on Time being
        /// added first. Returns true only if the second write, which holds both tables, succeeds.
        /// </summary>
        public static bool XMLWrite(string strFilePath, List<string> Days, string strStartTime = "", string strCutoffTime = "")
        {
            bool bXMLReturn = false;
            // The list is positional: index 0 is Monday through index 6 Sunday, matching the
            // column order below and CurrentScheduleDate. A list of any other length still
            // produces a file, filled from whatever the static fields already held.
            if (Days.Count() == 7)
            {
                Monday = Days[0];
                Tuesday = Days[1];
                Wednesday = Days[2];
                Thursday = Days[3];
                Friday = Days[4];
                Saturday = Days[5];
                Sunday = Days[6];
            }

            DataSet ds = new DataSet();
            DataTable dtScheduleInfo = new DataTable();
            DataTable dtTimeInfo = new DataTable();
           
            ds.Clear(); // clear any existing data
            ds.DataSetName = "Vault";
            
            try
            {
                StartTime = strStartTime;
                CutOfTime = strCutoffTime;

                dtTimeInfo.TableName = "Time";
                dtTimeInfo.Columns.Add("StartTime");
                dtTimeInfo.Columns.Add("CutoffTime");
                // Each table gets exactly one empty row, which is then filled through Rows[0];
                // every reader in this class looks only at Rows[0].
                dtTimeInfo.Rows.Add(dtTimeInfo.NewRow());
                dtTimeInfo.Rows[0]["StartTime"] = StartTime;
                dtTimeInfo.Rows[0]["CutoffTime"] = CutOfTime;

                ds.Tables.Add(dtTimeInfo);
                // This first write saves a file holding only the Time table. If the Days block
                // below fails, that file stays on disk and the method returns false. The
                // two-argument XMLRead would then fail on Tables[1] and hand back empty lists.
                ds.WriteXml(strFilePath);
            }
            catch( Exception)
            {

            }
            
            
            try
            {
                // Days columns in Monday-to-Sunday order become cells 0 to 6 of Tables[1], which
                // the two-argument XMLRead copies back into its list in the same order.
                dtScheduleInfo.TableName = "Days";
                dtScheduleInfo.Columns.Add("Monday");
                dtScheduleInfo.Columns.Add("Tuesday");
                dtScheduleInfo.Columns.Add("Wednesday");
                dtScheduleInfo.Columns.Add("Thursday");
                dtScheduleInfo.Columns.Add("Friday");
                dtScheduleInfo.Columns.Add("Saturday");
                dtScheduleInfo.Columns.Add("Sunday");
                dtScheduleInfo.Rows.Add(dtScheduleInfo.NewRow());
                dtScheduleInfo.Rows[0]["Monday"] = Monday;
                dtScheduleInfo.Rows[0]["Tuesday"] = Tuesday;
                dtScheduleInfo.Rows[0]["Wednesday"] = Wednesday;
                dtScheduleInfo.Rows[0]["Thursday"] = Thursday;
                dtScheduleInfo.Rows[0]["Friday"] = Friday;
                dtScheduleInfo.Rows[0]["Saturday"] = Saturday;
                dtScheduleInfo.Rows[0]["Sunday"] = Sunday;

                ds.Tables.Add(dtScheduleInfo);
                // WriteXml overwrites the file, so the result holds both tables in order: a Vault
                // root with a Time element followed by a Days element, each with its column values
                // as child elements. bXMLReturn becomes true only after this write.
                ds.WriteXml(strFilePath);
                bXMLReturn = true;
            }
            catch(Exception)
            {
                
            }

            return bXMLReturn;
            
        }

        /// <summary>
        /// Saves brick-level settings as one EBL row with SelectedNodes, LocalPath and
        /// MailBoxFolders, in that column order. Any argument equal to the empty string is stored
        /// as "0" instead, so readers get "0" back rather than an empty value.
        /// ExBrickBackusetXMLRead reads column 0 as the selection and column 1 as the path, which
        /// relies on this order. Any failure returns false without a log entry.
        /// </summary>
        public static bool CreateExBrickLevelBackupXML(string strFilePath, string strSelectedItems, string strLocalTempPath, string strMailBoxFolders)
        {
            bool bCreationReturn = false;

            DataSet ds = new DataSet();
            DataTable dtSchInfo = new DataTable();

            ds.Clear(); // clear any existing data
            ds.DataSetName = "Vault";

            try
            {
                dtSchInfo.TableName = "EBL";
                dtSchInfo.Columns.Add("SelectedNodes");
                dtSchInfo.Columns.Add("LocalPath");
                dtSchInfo.Columns.Add("MailBoxFolders");

                dtSchInfo.Rows.Add(dtSchInfo.NewRow());
                if (strSelectedItems != string.Empty)
                {
                    dtSchInfo.Rows[0]["SelectedNodes"] = strSelectedItems;
                }
                else
                {
                    dtSchInfo.Rows[0]["SelectedNodes"] = "0";
                }

                if (strLocalTempPath != string.Empty)
                {
                    dtSchInfo.Rows[0]["LocalPath"] = strLocalTempPath;
                }
                else
                {
                    dtSchInfo.Rows[0]["LocalPath"] = "0";
                }
                if (strMailBoxFolders != string.Empty)
                {
                    dtSchInfo.Rows[0]["MailBoxFolders"] = strMailBoxFolders;
                }
                else
                {
                    dtSchInfo.Rows[0]["MailBoxFolders"] = "0";
                }

                ds.Tables.Add(dtSchInfo);
                ds.WriteXml(strFilePath);

                bCreationReturn = true;
            }
            catch (Exception)
            {
            }

            return bCreationReturn;

        }

        /// <summary>
        /// Saves SQL job settings as one SQL row. The column order Servername, Username, Password,
        /// LocalPath, SelectedDatabase matters because SQLBackusetXMLRead reads LocalPath at index
        /// 3 and SelectedDatabase at index 4. Empty arguments are stored as "0"; for example, an
        /// empty database list becomes "0". Failures are logged with the exception message and
        /// return false.
        /// </summary>
        public static bool CreateSQLBackupXML(string strFilePath, string strServername, string strUsername, string strPassword, string strLocalTempPath, string Databases)
        {
            bool bCreationReturn = false;
            DataSet ds = new DataSet();
            DataTable dtSchInfo = new DataTable();
            ds.Clear(); // clear any existing data
            ds.DataSetName = "Vault";
            try
            {
                dtSchInfo.TableName = "SQL";
                dtSchInfo.Columns.Add("Servername");
                dtSchInfo.Columns.Add("Username");
                dtSchInfo.Columns.Add("Password");
                dtSchInfo.Columns.Add("LocalPath");
                dtSchInfo.Columns.Add("SelectedDatabase");

                dtSchInfo.Rows.Add(dtSchInfo.NewRow());
                if (strServername != string.Empty)
                {
                    dtSchInfo.Rows[0]["Servername"] = strServername;
                }
                else
                {
                    dtSchInfo.Rows[0]["Servername"] = "0";
                }
                if (strUsername != string.Empty)
                {
                    dtSchInfo.Rows[0]["Username"] = strUsername;
                }
                else
                {
                    dtSchInfo.Rows[0]["Username"] = "0";
                }
                if (strPassword != string.Empty)
                {
                    dtSchInfo.Rows[0]["Password"] = strPassword;
                }
                else
                {
                    dtSchInfo.Rows[0]["Password"] = "0";
                }
                if (strLocalTempPath != string.Empty)
                {
                    dtSchInfo.Rows[0]["LocalPath"] = strLocalTempPath;
                }
                else
                {
                    dtSchInfo.Rows[0]["LocalPath"] = "0";
                }

                if (Databases != string.Empty)
                {
                    dtSchInfo.Rows[0]["SelectedDatabase"] = Databases;
                }
                else
                {
                    dtSchInfo.Rows[0]["SelectedDatabase"] = "0";
                }

                ds.Tables.Add(dtSchInfo);
                ds.WriteXml(strFilePath);

                bCreationReturn = true;
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - CreateSQLBackupXML] [ " + ex.Message + " ]");
            }

            return bCreationReturn;
        }

        /// <summary>
        /// Saves ES settings as one ES row with LocalPath, SelectedDatabase and Version.
        /// ExServerBackusetXMLRead takes index 0 as the path and index 1 as the databases, so these
        /// two columns must stay first. Empty arguments become "0", and failures are logged and
        /// return false.
        /// </summary>
        public static bool CreateESBackupXML(string strFilePath, string strLocalTempPath, string Databases, string ServerVersion)
        {
            bool bCreationReturn = false;
            DataSet ds = new DataSet();
            DataTable dtSchInfo = new DataTable();
            ds.Clear(); // clear any existing data
            ds.DataSetName = "Vault";
            try
            {
                dtSchInfo.TableName = "ES";
                dtSchInfo.Columns.Add("LocalPath");
                dtSchInfo.Columns.Add("SelectedDatabase");
                dtSchInfo.Columns.Add("Version");

                dtSchInfo.Rows.Add(dtSchInfo.NewRow());

                if (strLocalTempPath != string.Empty)
                {
                    dtSchInfo.Rows[0]["LocalPath"] = strLocalTempPath;
                }
                else
                {
                    dtSchInfo.Rows[0]["LocalPath"] = "0";
                }

                if (Databases != string.Empty)
                {
                    dtSchInfo.Rows[0]["SelectedDatabase"] = Databases;
                }
                else
                {
                    dtSchInfo.Rows[0]["SelectedDatabase"] = "0";
                }

                if (ServerVersion != string.Empty)
                {
                    dtSchInfo.Rows[0]["Version"] = ServerVersion;
                }
                else
                {
                    dtSchInfo.Rows[0]["Version"] = "0";
                }

                ds.Tables.Add(dtSchInfo);
                ds.WriteXml(strFilePath);

                bCreationReturn = true;
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Exception - CreateESBackupXML] [ " + ex.Message + " ]");
            }

            return bCreationReturn;
        }

        

        /// <summary>
        /// Saves SQL connection input as one SQL row with Servername, Authtype, Username and
        /// Password. The table name matches CreateSQLBackupXML's but the columns differ: index 3
        /// here is Password, where the backup file has LocalPath. SQLBackusetXMLRead therefore fits
        /// only the backup file's layout. Empty strings become "0", and failures return false
        /// without logging.
        /// </summary>
        public static bool CreateSQLInputXML(string strFilePath, string Servername, bool bSQLAuth, string Username, string Password)
        {
            bool bCreationReturn = false;
          
            DataSet ds = new DataSet();
            DataTable dtSchInfo = new DataTable();
            ds.Clear(); // clear any existing data
            ds.DataSetName = "Vault";
            try
            {
                dtSchInfo.TableName = "SQL";
                dtSchInfo.Columns.Add("Servername");
                dtSchInfo.Columns.Add("Authtype");
                dtSchInfo.Columns.Add("Username");
                dtSchInfo.Columns.Add("Password");

                dtSchInfo.Rows.Add(dtSchInfo.NewRow());
                if (Servername != string.Empty)
                {
                    dtSchInfo.Rows[0]["Servername"] = Servername;
                }
                else
                {
                    dtSchInfo.Rows[0]["Servername"] = "0";
                }
                // Authtype is "1" when bSQLAuth is true and "0" otherwise. The integer 1 ends up
                // as text because columns added by name alone default to the string type.
                if (bSQLAuth == true)
                {
                    dtSchInfo.Rows[0]["Authtype"] = 1;
                }
                else
                {
                    dtSchInfo.Rows[0]["Authtype"] = "0";
                }
                if (Username != string.Empty)
                {
                    dtSchInfo.Rows[0]["Username"] = Username;
                }
                else
                {
                    dtSchInfo.Rows[0]["Username"] = "0";
                }
                if (Password != string.Empty)
                {
                    dtSchInfo.Rows[0]["Password"] = Password;
                }
                else
                {
                    dtSchInfo.Rows[0]["Password"] = "0";
                }

                ds.Tables.Add(dtSchInfo);
                ds.WriteXml(strFilePath);

                bCreationReturn = true;
            }
            catch (Exception )
            {
               
            }
            return bCreationReturn;
        }

        /// <summary>
        /// Reads a three-table file and returns the first two cells of row 0 from tables 0, 1 and 2
        /// as the SQL, ExchangeServer and BrickLevel lists. The lists are created before anything
        /// else, so callers always receive non-null lists. Tables are read in order, so a file with
        /// only one table yields a two-item SQL list and two empty lists, after the
        /// IndexOutOfRangeException is logged.
        /// </summary>
        public static void XMLRead(string strFilePath, out List<string> SQL, out List<string> ExchangeServer, out List<string> BrickLevel)
        {
            DataSet oDs = new DataSet();
            SQL = new List<string>();
            ExchangeServer = new List<string>();
            BrickLevel = new List<string>();
            try
            {
                oDs.Clear();
                // Checking existence first lets a missing file return empty lists quietly, with no
                // log entry.
                if (!File.Exists(strFilePath))
                {
                    return;
                }
                oDs.ReadXml(strFilePath);
                
                // Cell 0 is the schedule text that the Get*NextBackupTime methods split on ':' and
                // cell 1 is the value they append in parentheses. Those callers test Count == 2
                // before using either cell.
                SQL.Add(oDs.Tables[0].Rows[0][0].ToString());
                SQL.Add(oDs.Tables[0].Rows[0][1].ToString());

                ExchangeServer.Add(oDs.Tables[1].Rows[0][0].ToString());
                ExchangeServer.Add(oDs.Tables[1].Rows[0][1].ToString());

                BrickLevel.Add(oDs.Tables[2].Rows[0][0].ToString());
                BrickLevel.Add(oDs.Tables[2].Rows[0][1].ToString());
               
            }
            catch (Exception exs)
            {
                LogWriter.MakeLogEntry("exception: " + exs.Message);
            }

        }

        /// <summary>
        /// Reads the schedule file written by XMLWrite: seven day cells from Tables[1] and the
        /// start and cutoff times from Tables[0]. There is no existence check, so a missing file
        /// throws inside the try, is logged, and both lists come back empty. Days are read before
        /// times, so a failure on the Days table also leaves Times empty.
        /// </summary>
        public static void XMLRead(string strFilePath, out List<string> days, out List<string> Times)
        {
            DataSet oDs = new DataSet();
            days = new List<string>();
            Times = new List<string>();
            try
            {
                oDs.Clear();
                oDs.ReadXml(strFilePath);
                days.Add(oDs.Tables[1].Rows[0][0].ToString());
                days.Add(oDs.Tables[1].Rows[0][1].ToString());
                days.Add(oDs.Tables[1].Rows[0][2].ToString());
                days.Add(oDs.Tables[1].Rows[0][3].ToString());
                days.Add(oDs.Tables[1].Rows[0][4].ToString());
                days.Add(oDs.Tables[1].Rows[0][5].ToString());
                days.Add(oDs.Tables[1].Rows[0][6].ToString());
                Times.Add(oDs.Tables[0].Rows[0][0].ToString());
                Times.Add(oDs.Tables[0].Rows[0][1].ToString());

            }
            catch (Exception exs)
            {
                LogWriter.MakeLogEntry("exception: " + exs.Message);
            }

        }

        /// <summary>
        /// Returns LocalPath and SelectedDatabase from a file written by CreateSQLBackupXML,
        /// reading row 0 at indexes 3 and 4. Both out values are assigned on every path: a missing
        /// file, an unreadable file or too few columns gives two empty strings. A "0" stored for an
        /// empty value comes back as "0".
        /// </summary>
        public static void SQLBackusetXMLRead(string strFilePath,out string LocalPath,out string Selecteddb)
        {
            DataSet oDs = new DataSet();
            try
            {
                oDs.Clear();
                oDs.ReadXml(strFilePath);

                LocalPath = oDs.Tables[0].Rows[0][3].ToString();

                Selecteddb = oDs.Tables[0].Rows[0][4].ToString();
            }
            catch (Exception)
            {
                LocalPath = string.Empty;
                Selecteddb = string.Empty;
            }
        }

        /// <summary>
        /// Same pattern for the ES file: index 0 is LocalPath and index 1 SelectedDatabase,
        /// matching CreateESBackupXML's column order. Any failure yields two empty strings.
        /// </summary>
        public static void ExServerBackusetXMLRead(string strFilePath, out string LocalPath, out string Selecteddb)
        {
            DataSet oDs = new DataSet();
            try
            {
                oDs.Clear();
                oDs.ReadXml(strFilePath);

                LocalPath = oDs.Tables[0].Rows[0][0].ToString();
                Selecteddb = oDs.Tables[0].Rows[0][1].ToString();
            }
            catch (Exception)
            {
                LocalPath = string.Empty;
                Selecteddb = string.Empty;
            }
        }

        /// <summary>
        /// Reads the EBL file from CreateExBrickLevelBackupXML, where SelectedNodes is column 0 and
        /// LocalPath column 1; that is why the selection is read first here. Any failure yields two
        /// empty strings.
        /// </summary>
        public static void ExBrickBackusetXMLRead(string strFilePath, out string LocalPath, out string Selecteddb)
        {
            DataSet oDs = new DataSet();
            try
            {
                oDs.Clear();
                oDs.ReadXml(strFilePath);
                Selecteddb = oDs.Tables[0].Rows[0][0].ToString();
                LocalPath = oDs.Tables[0].Rows[0][1].ToString();
            }
            catch (Exception)
            {
                LocalPath = string.Empty;
                Selecteddb = string.Empty;
            }
        }

        /// <summary>
        /// Returns the next ES run for display, choosing the earlier of the two entries in the
        /// next-schedule file: table 1 (exNext) and table 2 (blNext). Each entry's first cell is
        /// split on ':' into year, month, day, hour, minute and second. It is reformatted as
        /// month/day/year with a 12-hour clock and followed by the entry's second cell in
        /// parentheses. Any exception returns the string built so far, which is empty unless the
        /// exNext entry was already formatted.
        /// </summary>
        public static string GetESNextBackupTime()
        {
            string strNextBackupSchedule = string.Empty;
            string strNextBLBackupSchedule = string.Empty;
            try
            {
                string strSchedule = string.Empty;
                List<string> sqlNext, exNext, blNext;
                string[] strArrayForDateTime;
                string strHour = string.Empty;
                string strMinute = string.Empty;
                string strSeconds = string.Empty;
                string strPeriod = string.Empty;
                DateTime schDate, schBMDate;
                schDate = new DateTime();
                schBMDate = new DateTime();
                // Reading Exchange NextSchedule
                XMLINFO.XMLRead(PathOfConfigFiles.UserExServerNextScheduleFilePath(), out sqlNext, out exNext, out blNext);
                // An entry needs exactly two cells and its text exactly six ':'-separated parts.
                // Anything else is skipped, which leaves schDate at its default value.
                if (exNext.Count == 2)
                {
                    strArrayForDateTime = exNext[0].Split(new char[] { ':' });
                    if (strArrayForDateTime.Count() == 6)
                    {
                        strHour = strArrayForDateTime[3];
                        // A "-1" hour returns an empty string at once, before blNext is looked at,
                        // so no next run is shown even if the other entry holds a real time.
                        if (strHour == "-1")
                        {
                            return string.Empty;
                        }
                        strMinute = strArrayForDateTime[4];
                        strSeconds = strArrayForDateTime[5];
                        // The hour stays in 24-hour form for the DateTime below; only the display
                        // text is converted. Hour 14 shows as "2" with PM, 12 stays "12" with PM,
                        // and 0 stays "0" with AM. Minutes and seconds are shown as stored, so "5"
                        // is not padded to "05".
                        int hour = Convert.ToInt32(strHour);
                        if (hour > 12)
                        {
                            strHour = (hour - 12).ToString();
                            strPeriod = "PM";
                        }
                        else if (hour == 12)
                        {
                            strPeriod = "PM";
                        }
                        else
                        {
                            strPeriod = "AM";
                        }
                        // Example: parts yyyy, M, D, 14, 30, 0 with second cell X give "M/D/yyyy
                        // 2:30:0 PM (X)". Text that is not a number makes int.Parse throw, and the
                        // outer catch turns that into the string built so far.
                        strNextBackupSchedule = strArrayForDateTime[1] + "/" + strArrayForDateTime[2] + "/" + strArrayForDateTime[0] + " " + strHour + ":" + strMinute + ":" + strSeconds + " " + strPeriod + " (" + exNext[1] + ")";
                        // schDate keeps the 24-hour value so the two entries can be compared. An
                        // impossible combination such as month 13 throws
                        // ArgumentOutOfRangeException and ends the method through the catch.
                        schDate = new DateTime(int.Parse(strArrayForDateTime[0]),
                            int.Parse(strArrayForDateTime[1]),
                            int.Parse(strArrayForDateTime[2]),
                            hour,
                            int.Parse(strMinute),
                            int.Parse(strSeconds));
                    }
                }

                //Reading Exchange BM NextSchedule
                if (blNext.Count == 2)
                {
                    // The blNext entry goes through the same steps into its own string and
                    // schBMDate, reusing the shared parse variables.
                    strArrayForDateTime = blNext[0].Split(new char[] { ':' });
                    if (strArrayForDateTime.Count() == 6)
                    {
                        strHour = strArrayForDateTime[3];
                        if (strHour == "-1")
                        {
                            // As above, a "-1" hour here discards even an exNext result that was
                            // already formatted.
                            return string.Empty;
                        }
                        strMinute = strArrayForDateTime[4];
                        strSeconds = strArrayForDateTime[5];
                        int hour = Convert.ToInt32(strHour);
                        if (hour > 12)
                        {
                            strHour = (hour - 12).ToString();
                            strPeriod = "PM";
                        }
                        else if (hour == 12)
                        {
                            strPeriod = "PM";
                        }
                        else
                        {
                            strPeriod = "AM";
                        }
                        strNextBLBackupSchedule = strArrayForDateTime[1] + "/" + strArrayForDateTime[2] + "/" + strArrayForDateTime[0] + " " + strHour + ":" + strMinute + ":" + strSeconds + " " + strPeriod + " (" + blNext[1] + ")";
                        schBMDate = new DateTime(int.Parse(strArrayForDateTime[0]),
                            int.Parse(strArrayForDateTime[1]),
                            int.Parse(strArrayForDateTime[2]),
                            hour,
                            int.Parse(strMinute),
                            int.Parse(strSeconds));
                    }
                }

                // A DateTime whose Year is 1 is the unset default. If only blNext is set, its text
                // is used; if both are set, the earlier wins and a tie keeps exNext; if only
                // exNext or neither is set, strNextBackupSchedule stays as it is. For example,
                // exNext at 18:00 and blNext at 09:00 on the same day give the blNext text.
                if (schDate.Year == 1 && schBMDate.Year != 1)
                {
                    strNextBackupSchedule = strNextBLBackupSchedule;
                }
                else if (schDate.Year != 1 && schBMDate.Year != 1)
                {
                    if (DateTime.Compare(schDate, schBMDate) > 0)
                        strNextBackupSchedule = strNextBLBackupSchedule;

                }
            }
            catch (Exception)
            {
                
            }
            
            return strNextBackupSchedule;
        }

        /// <summary>
        /// Formats the single SQL entry, table 0 of the SQL next-schedule file, in the same
        /// month/day/year 12-hour form as GetESNextBackupTime, with the second cell in parentheses.
        /// There is no comparison here. A "-1" hour, a missing or malformed entry, or any exception
        /// gives an empty string.
        /// </summary>
        public static string GetSQLNextBackupTime()
        {
            string strNextBackupSchedule = string.Empty;
            try
            {
                string strSchedule = string.Empty;
                List<string> sqlNext, exNext, blNext;
                string[] strArrayForDateTime;
                string strHour = string.Empty;
                string strMinute = string.Empty;
                string strSeconds = string.Empty;
                string strPeriod = string.Empty;
                XMLINFO.XMLRead(PathOfConfigFiles.UserSQLNextScheduleFilePath(), out sqlNext, out exNext, out blNext);
                if (sqlNext.Count == 2)
                {
                    strArrayForDateTime = sqlNext[0].Split(new char[] { ':' });
                    if (strArrayForDateTime.Count() == 6)
                    {
                        strHour = strArrayForDateTime[3];
                        strMinute = strArrayForDateTime[4];
                        strSeconds = strArrayForDateTime[5];
                        if (strHour == "-1")
                        {
                            return string.Empty;
                        }

                        int hour = Convert.ToInt32(strHour);
                        if (hour > 12)
                        {
                            strHour = (hour - 12).ToString();
                            strPeriod = "PM";
                        }
                        else if (hour == 12)
                        {
                            strPeriod = "PM";
                        }
                        else
                        {
                            strPeriod = "AM";
                        }
                        // Built only after every check has passed, so this is the one assignment
                        // that makes the result non-empty.
                        strNextBackupSchedule = strArrayForDateTime[1] + "/" + strArrayForDateTime[2] + "/" + strArrayForDateTime[0] + " " + strHour + ":" + strMinute + ":" + strSeconds + " " + strPeriod + " (" + sqlNext[1] + ")";
                    }
                }
            }
            catch (Exception)
            {
                
            }
            return strNextBackupSchedule;
        }

        /// <summary>
        /// Returns the same combined result as GetESNextBackupTime, so both callers see the earlier
        /// of the exNext and blNext entries.
        /// </summary>
        public static string GetBrickNextBackupTime()
        {
            return GetESNextBackupTime();
        }

        /// <summary>
        /// The progress window's "Next scheduled job" line: type 0 is the Exchange job (full
        /// server and brick level, as ESNextBackupTime shows it), any other the SQL job. Empty
        /// when nothing is scheduled.
        /// </summary>
        public static string NextBackupTime(int type)
        {
            // Only 0 selects the ES path; 1, 2 or a negative type all read the SQL schedule.
            string next = type == 0 ? GetESNextBackupTime() : GetSQLNextBackupTime();
            return string.IsNullOrEmpty(next) ? string.Empty : "Next scheduled job: " + next;
        }

        /// <summary>
        /// Replaces Backupsets.xml in the folder from ApplicationdataFolderWithUsername with three
        /// lists of backup-set names. It writes a Vault root holding SQL, ES and BL elements, each
        /// with one Backupsetname child per name and no children for an empty list.
        /// ReadBackupSetsInfoFromXML reads this layout back. The delete sits outside any try, so an
        /// IOException from a locked file reaches the caller; failures while writing are swallowed.
        /// </summary>
        public static void WriteBackupSetNameIntoXML(List<string> SQLSets, List<string> ESSets, List<string> BLSets)
        {
            string xmlPath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\Backupsets.xml";
            if (File.Exists(xmlPath))
            {
                File.Delete(xmlPath);
            }
            try
            {
                // If the writer below fails, this empty file is what remains; XDocument.Load
                // cannot parse it, so ReadBackupSetsInfoFromXML then returns three empty lists.
                File.WriteAllText(xmlPath, string.Empty);
            }
            catch (Exception)
            {
            }
            try
            {
                // XmlTextWriter with Encoding.UTF8 writes a byte-order mark and an XML
                // declaration, and Indented formatting puts each element on its own line. Element
                // names must match what the reader compares against, including ES here where
                // AdvBackupStatus.xml uses EX.
                XmlTextWriter writer = new XmlTextWriter(xmlPath, Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("Vault");

                writer.WriteStartElement("SQL");
                foreach (string backupsetname in SQLSets)
                {
                    writer.WriteElementString("Backupsetname", backupsetname);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("ES");
                foreach (string backupsetname in ESSets)
                {
                    writer.WriteElementString("Backupsetname", backupsetname);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("BL");
                foreach (string backupsetname in BLSets)
                {
                    writer.WriteElementString("Backupsetname", backupsetname);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }

            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Adds one entry per BackupSetName under the Type section (SQL, EX or BL) of
        /// AdvBackupStatus.xml to the caller's dictionary, keyed by the trimmed name attribute. The
        /// value is a code and text: "2|" when neither date is set and "1|" when only success_date
        /// is set. It is "0|" when failed_date is set, with a day count appended if a past success
        /// date exists. A missing file adds nothing; an exception is logged and stops the loop,
        /// keeping entries added so far.
        /// </summary>
        public static void ReadLastSuccessDate(string Type, ref Dictionary<string, string> Dictlist)
        {
            try
            {
                bool bException = false;
                XmlDocument xDoc = new XmlDocument();
                // With XmlResolver set to null, Load resolves no external DTDs or entities that
                // the file refers to.
                xDoc.XmlResolver = null;
                if (!File.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\AdvBackupStatus.xml"))
                {
                    return;
                }
                
                xDoc.Load(PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\AdvBackupStatus.xml");
                XmlNodeList xNodelst = xDoc.SelectNodes("/Vault");
                string success_date = string.Empty;
                string failed_date = string.Empty;
                string no_bk_Days = string.Empty;
               

                // SelectNodes("/Vault") matches only a root named Vault. With another root the
                // list is empty, its indexer returns null, and this call throws into the catch.
                XmlNode xNodeType = xNodelst[0].SelectSingleNode(Type);
                if (xNodeType != null && xNodeType.HasChildNodes)
                {
                    // Selecting BackupSetName skips the NoBackupSet placeholder that an empty
                    // section holds. Each node needs name, success_date and failed_date
                    // attributes; a missing one makes GetNamedItem return null, and the .Value
                    // access throws.
                    foreach (XmlNode node in xNodeType.SelectNodes("BackupSetName"))
                    {
                        success_date = node.Attributes.GetNamedItem("success_date").Value.Trim();
                        failed_date = node.Attributes.GetNamedItem("failed_date").Value.Trim();

                        if((!string.IsNullOrEmpty(failed_date)) || (!string.IsNullOrEmpty(success_date)))
                        {
                            if (!string.IsNullOrEmpty(failed_date))
                            {
                                if (!string.IsNullOrEmpty(success_date))
                                {
                                    // success_date is split into year, month, day, hour, minute
                                    // and second. A text with any other part count, or a success
                                    // time later than now, gives a plain "0|".
                                    string[] dateTimeArry = success_date.Split(new char[] { ':' });
                                    TimeSpan diff = new TimeSpan();
                                    bException = false;
                                    if (dateTimeArry.Length == 6)
                                    {
                                         DateTime dtsuccess = new DateTime(int.Parse(dateTimeArry[0]),
                                             int.Parse(dateTimeArry[1]),
                                             int.Parse(dateTimeArry[2]),
                                             int.Parse(dateTimeArry[3]),
                                             int.Parse(dateTimeArry[4]),
                                             int.Parse(dateTimeArry[5]));

                                         DateTime dtNow = DateTime.Now;
                                         if (DateTime.Compare(dtsuccess, dtNow) <= 0)
                                         {
                                             no_bk_Days = string.Empty;
                                             diff = dtNow.Subtract(dtsuccess);
                                             // diff.Days counts whole days only. 47 hours gives 1
                                             // and "0|No backup since 1 day"; 3 days 2 hours gives
                                             // "0|No backup since 3 day(s) " with its trailing
                                             // space; under 24 hours gives just "0|".
                                             if (diff.Days != 0)
                                             {
                                                 if (diff.Days == 1)
                                                 {
                                                     no_bk_Days = "No backup since " + diff.Days.ToString()+" day";
                                                 }
                                                 else
                                                 {
                                                     no_bk_Days = "No backup since " + diff.Days.ToString() + " day(s) ";
                                                 }
                                             }
                                             // Dictionary.Add throws on a key already present,
                                             // whether the caller put it in before the call or the
                                             // name repeats in the section. The catch then ends
                                             // processing for all later nodes.
                                             Dictlist.Add(node.Attributes.GetNamedItem("name").Value.Trim(), "0|" + no_bk_Days);
                                         }
                                         else
                                         {
                                             bException = true;
                                         }
                                    }
                                    else
                                    {
                                        bException = true;
                                    }
                                    if (bException)
                                    {
                                        Dictlist.Add(node.Attributes.GetNamedItem("name").Value.Trim(), "0|");
                                    }
                                         
                                }
                                else
                                {
                                    Dictlist.Add(node.Attributes.GetNamedItem("name").Value.Trim(), "0|");
                                }
                            }
                            else
                            {
                                Dictlist.Add(node.Attributes.GetNamedItem("name").Value.Trim(), "1|");
                            }
                        }
                        else
                        {
                            Dictlist.Add(node.Attributes.GetNamedItem("name").Value.Trim(), "2|");
                        }
                        
                    }
                }
                
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ Exception - ReadLastSuccessDate ] [ "+DateTime.Now.ToString()+" ] [ exception:  " + ex.Message + " ]");
            }
        }

        /// <summary>
        /// Adds a backup set with empty dates to the section named by Type and rewrites
        /// AdvBackupStatus.xml. The file's three sections are first loaded into lists of
        /// "name|success_date|failed_date" strings and the new "name||" entry is appended to the
        /// matching list. WriteBackupSetStatusIntoAdvBackupStatusXML then writes everything back. A
        /// name already present is added a second time. A Type other than SQL, EX or BL appends
        /// nothing but still rewrites the file.
        /// </summary>
        public static void AddToAdvBackupStatusXML(string Type, string Backupsetname)
        {
            List<string> SQLSets = new List<string>();
            List<string> ESSets = new List<string>();
            List<string> BLSets = new List<string>();
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                // With no existing file the lists stay empty, so the rewritten file holds just the
                // new set plus NoBackupSet placeholders in the other two sections.
                if (File.Exists(PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\AdvBackupStatus.xml"))
                {
                    xDoc.Load(PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\AdvBackupStatus.xml");
                    XmlNodeList xNodelst = xDoc.SelectNodes("/Vault");
                    string backupsetname = string.Empty;
                    string success_date = string.Empty;
                    string failed_date = string.Empty;
                    string no_bk_Days = string.Empty;

                    XmlNode xNode = xNodelst[0];
                    XmlNode xNodeSQL = xNode.SelectSingleNode("SQL");
                    XmlNode xNodeESE = xNode.SelectSingleNode("EX");
                    XmlNode xNodeBLE = xNode.SelectSingleNode("BL");
                    if (xNodeSQL != null && xNodeSQL.HasChildNodes)
                    {
                        foreach (XmlNode node in xNodeSQL.ChildNodes)
                        {
                            // Requiring exactly three attributes skips the attribute-less
                            // NoBackupSet placeholder.
                            if (node.Attributes.Count == 3)
                            {
                                string sqllist = node.Attributes.GetNamedItem("name").Value.Trim() + "|" + node.Attributes.GetNamedItem("success_date").Value.Trim() + "|" + node.Attributes.GetNamedItem("failed_date").Value.Trim();
                                SQLSets.Add(sqllist);
                            }
                        }
                    }

                    if (xNodeESE != null && xNodeESE.HasChildNodes)
                    {
                        foreach (XmlNode node in xNodeESE.ChildNodes)
                        {
                            if (node.Attributes.Count == 3)
                            {
                                string eselist = node.Attributes.GetNamedItem("name").Value.Trim() + "|" + node.Attributes.GetNamedItem("success_date").Value.Trim() + "|" + node.Attributes.GetNamedItem("failed_date").Value.Trim();
                                ESSets.Add(eselist);
                            }
                        }
                    }

                    if (xNodeBLE != null && xNodeBLE.HasChildNodes)
                    {
                        foreach (XmlNode node in xNodeBLE.ChildNodes)
                        {
                            if (node.Attributes.Count == 3)
                            {
                                string blelist = node.Attributes.GetNamedItem("name").Value.Trim() + "|" + node.Attributes.GetNamedItem("success_date").Value.Trim() + "|" + node.Attributes.GetNamedItem("failed_date").Value.Trim();
                                BLSets.Add(blelist);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ Exception - AddToAdvBackupStatusXML] [ " + DateTime.Now.ToString() + " ] [ exception:  " + ex.Message + " ]");
            }

            // This block runs even when reading failed part way. The file is then rewritten from
            // the entries collected before the failure plus the new one.
            try
            {
                if (Type.Trim() == "SQL")
                {
                    // The trailing "||" splits into three parts: the trimmed name and two empty
                    // dates. The new set is therefore written with empty success_date and
                    // failed_date, and ReadLastSuccessDate reports it as "2|". Example: "  Daily "
                    // becomes "Daily||".
                    string isSQLAdded = Backupsetname.Trim() + "||";
                    SQLSets.Add(isSQLAdded);
                }

                if (Type.Trim() == "EX")
                {
                    string isEXAdded = Backupsetname.Trim() + "||";
                    ESSets.Add(isEXAdded);
                }

                if (Type.Trim() == "BL")
                {
                    string isBLAdded = Backupsetname.Trim() + "||";
                    BLSets.Add(isBLAdded);
                }


                WriteBackupSetStatusIntoAdvBackupStatusXML(SQLSets, ESSets, BLSets);
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception in AddToAdvBackupStatusXML:  " + ex.Message + " ]");
            }
        }

        /// <summary>
        /// Rebuilds AdvBackupStatus.xml without any BackupSetName whose trimmed name attribute
        /// equals Backupsetname, checking all three sections. Kept entries are turned back into
        /// "name|success_date|failed_date" strings and written out. Matching is exact and
        /// case-sensitive, and the argument itself is not trimmed, so " Daily" matches no entry.
        /// Without the file, Load throws, the exception is logged and nothing is written.
        /// </summary>
        public static void DeleteFromAdvBackupStatusXML(string Type, string Backupsetname)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\AdvBackupStatus.xml");
                XmlNodeList xNodelst = xDoc.SelectNodes("/Vault");
                string backupsetname = string.Empty;
                string success_date = string.Empty;
                string failed_date = string.Empty;
                string no_bk_Days = string.Empty;

                // xNodelst[0] is the Vault root. A file with another root makes it null, so the
                // next line throws into the catch and the file is left untouched.
                XmlNode xNode = xNodelst[0];
                XmlNode xNodeSQL = xNode.SelectSingleNode("SQL");
                XmlNode xNodeESE = xNode.SelectSingleNode("EX");
                XmlNode xNodeBLE = xNode.SelectSingleNode("BL");

                List<string> SQLSets = new List<string>();
                List<string> ESSets = new List<string>();
                List<string> BLSets = new List<string>();

                if (xNodeSQL != null && xNodeSQL.HasChildNodes)
                {
                    foreach (XmlNode node in xNodeSQL.SelectNodes("BackupSetName"))
                    {
                        if (Backupsetname != node.Attributes.GetNamedItem("name").Value.Trim())
                        {
                            string sqllist = node.Attributes.GetNamedItem("name").Value.Trim() + "|" + node.Attributes.GetNamedItem("success_date").Value.Trim() + "|" + node.Attributes.GetNamedItem("failed_date").Value.Trim();
                            SQLSets.Add(sqllist);
                        }
                        else
                        {
                            LogWriter.MakeLogEntry("[ Delete ] [ " + DateTime.Now.ToString() + " ] [ (SQL) Delete from AdvBackupStatus file : " + Backupsetname + " ]");
                        }
                    }
                }

                if (xNodeESE != null && xNodeESE.HasChildNodes)
                {
                    foreach (XmlNode node in xNodeESE.SelectNodes("BackupSetName"))
                    {
                        if (Backupsetname != node.Attributes.GetNamedItem("name").Value.Trim())
                        {
                            string eselist = node.Attributes.GetNamedItem("name").Value.Trim() + "|" + node.Attributes.GetNamedItem("success_date").Value.Trim() + "|" + node.Attributes.GetNamedItem("failed_date").Value.Trim();
                            ESSets.Add(eselist);
                        }
                        else
                        {
                            LogWriter.MakeLogEntry("[ Delete ] [ " + DateTime.Now.ToString() + " ] [ (EX) Delete from AdvBackupStatus file : " + Backupsetname + " ]");
                        }
                    }
                }

                if (xNodeBLE != null && xNodeBLE.HasChildNodes)
                {
                    foreach (XmlNode node in xNodeBLE.SelectNodes("BackupSetName"))
                    {
                        if (Backupsetname != node.Attributes.GetNamedItem("name").Value.Trim())
                        {
                            string blelist = node.Attributes.GetNamedItem("name").Value.Trim() + "|" + node.Attributes.GetNamedItem("success_date").Value.Trim() + "|" + node.Attributes.GetNamedItem("failed_date").Value.Trim();
                            BLSets.Add(blelist);
                        }
                        else
                        {
                            LogWriter.MakeLogEntry("[ Delete ] [ " + DateTime.Now.ToString() + " ] [ (BL) Delete from AdvBackupStatus file : " + Backupsetname + " ]");
                        }
                    }
                }

                // Reached only if every node was read; an exception above skips this rewrite, so a
                // partial list does not replace the file here.
                WriteBackupSetStatusIntoAdvBackupStatusXML(SQLSets, ESSets, BLSets);
                
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at DeleteFromAdvBackupStatusXML:  " + ex.ToString() + " ]");
            }
        }

        /// <summary>
        /// Deletes and recreates AdvBackupStatus.xml from three lists whose items are
        /// "name|success_date|failed_date". The output is a Vault root with SQL, EX and BL
        /// sections, each holding one BackupSetName element per item. For example, "Daily||"
        /// becomes a BackupSetName with name "Daily" and empty success_date and failed_date. Errors
        /// while creating the empty file are logged, and writing is still attempted.
        /// </summary>
        public static void WriteBackupSetStatusIntoAdvBackupStatusXML(List<string> SQLSets, List<string> ESSets, List<string> BLSets)
        {
            string xmlPath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\AdvBackupStatus.xml";
            try
            {
                if (File.Exists(xmlPath))
                {
                    File.Delete(xmlPath);
                }
                // If the writer below fails, this empty file is what remains, and the next Load in
                // the other methods throws and is logged.
                File.WriteAllText(xmlPath, string.Empty);
            }
            catch (Exception ex)
            {
                LogWriter.MakeLogEntry("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at File.WriteAllText:  " + ex.Message + " ]");
            }

            try
            {
                XmlTextWriter writer = new XmlTextWriter(xmlPath, Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("Vault");

                writer.WriteStartElement("SQL");
                foreach (string backupsetname in SQLSets)
                {
                    // The split on '|' must give at least three parts. An item such as "Daily"
                    // with no separators throws IndexOutOfRangeException, which the catch logs,
                    // and the rest of the file is not written.
                    string[] sqldata = backupsetname.Split(new char[] { '|' });
                    writer.WriteStartElement("BackupSetName");
                    writer.WriteAttributeString("name", sqldata[0]);
                    writer.WriteAttributeString("success_date", sqldata[1]);
                    writer.WriteAttributeString("failed_date", sqldata[2]);
                    writer.WriteEndElement();
                }
                // An empty list writes a NoBackupSet element so the section still has a child. The
                // readers pass over it: ReadLastSuccessDate and DeleteFromAdvBackupStatusXML
                // select only BackupSetName nodes, and AddToAdvBackupStatusXML requires three
                // attributes.
                if (SQLSets.Count == 0)
                {
                    writer.WriteStartElement("NoBackupSet");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("EX");
                foreach (string backupsetname in ESSets)
                {
                    string[] esedata = backupsetname.Split(new char[] { '|' });
                    writer.WriteStartElement("BackupSetName");
                    writer.WriteAttributeString("name", esedata[0]);
                    writer.WriteAttributeString("success_date", esedata[1]);
                    writer.WriteAttributeString("failed_date", esedata[2]);
                    writer.WriteEndElement();
                }
                if (ESSets.Count == 0)
                {
                    writer.WriteStartElement("NoBackupSet");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("BL");
                foreach (string backupsetname in BLSets)
                {
                    string[] bledata = backupsetname.Split(new char[] { '|' });
                    writer.WriteStartElement("BackupSetName");
                    writer.WriteAttributeString("name", bledata[0]);
                    writer.WriteAttributeString("success_date", bledata[1]);
                    writer.WriteAttributeString("failed_date", bledata[2]);
                    writer.WriteEndElement();
                }
                if (BLSets.Count == 0)
                {
                    writer.WriteStartElement("NoBackupSet");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception wbsd)
            {
                LogWriter.MakeLogEntry("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at WriteBackupSetStatusIntoAdvBackupStatusXML:  " + wbsd.ToString() + " ]");
            }
        }

        /// <summary>
        /// Reads Backupsets.xml as written by WriteBackupSetNameIntoXML and returns the names under
        /// the SQL, ES and BL elements. The out lists are created first and filled from working
        /// lists after the try. A missing or unparsable file therefore gives three empty lists, and
        /// a failure part way returns the names gathered so far.
        /// </summary>
        public static void ReadBackupSetsInfoFromXML(out List<string> SList, out List<string> EList, out List<string> BList)
        {
            SList = new List<string>();
            EList = new List<string>();
            BList = new List<string>();

            List<string> backupsetS = new List<string>();
            List<string> backupsetE = new List<string>();
            List<string> backupsetB = new List<string>();
            try
            {
                XDocument xdoc = XDocument.Load(PathOfConfigFiles.ApplicationdataFolderWithUsername() + @"\Backupsets.xml");
               
                if (xdoc != null)
                {
                    // Descendants walks every element below the root at any depth. Leaf
                    // Backupsetname elements are passed over, and each SQL, ES or BL container
                    // adds the values of its direct children; a container that appears twice adds
                    // its names twice.
                    foreach (XElement node in xdoc.Root.Descendants() )
                    {
                        if (node.Name != "Backupsetname")
                        {
                            if (node.Name == "SQL")
                            {
                                foreach (XElement nodeItem in node.Elements())
                                {
                                    backupsetS.Add(nodeItem.Value);
                                }
                            }

                            if (node.Name == "ES")
                            {
                                foreach (XElement nodeItem in node.Elements())
                                {
                                    backupsetE.Add(nodeItem.Value);
                                }
                            }

                            if (node.Name == "BL")
                            {
                                foreach (XElement nodeItem in node.Elements())
                                {
                                    backupsetB.Add(nodeItem.Value);
                                }
                            }
                        }
                        
                    }
                }
            }
            catch (Exception)
            {
                
            }
            SList.AddRange(backupsetS);
            EList.AddRange(backupsetE);
            BList.AddRange(backupsetB);
        }

        /// <summary>
        /// Returns the date of the next scheduled day as "year:month:day". The seven flags are
        /// Monday first and "1" marks a scheduled day. Days are checked from today onward with
        /// wrap-around, each step one day further. With no flag set it returns the date one week
        /// ahead, and a list not holding seven items gives an empty string. Month and day are not
        /// padded, so a date in March gives month "3".
        /// </summary>
        public static string CurrentScheduleDate(List<string> Readdays)
        {
            string strResult = string.Empty;
            if (Readdays.Count == 7)
            {
                string Monday = Readdays[0];
                string Tuesday = Readdays[1];
                string Wednesday = Readdays[2];
                string Thursday = Readdays[3];
                string Friday = Readdays[4];
                string Saturday = Readdays[5];
                string Sunday = Readdays[6];

                // InvariantCulture day names are English and start with Sunday, matching
                // DayOfWeek, so the lowercase comparisons below work under any user culture. Only
                // today's weekday is used, not the time of day, so a day flagged for today is
                // chosen at any hour.
                string strDay = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.DayNames[(int)System.DateTime.Now.DayOfWeek];
                if (strDay.ToLower() == "monday")
                {
                    // Example: on a Monday with only Thursday set, the checks run Monday, Tuesday,
                    // Wednesday, Thursday and return today plus 3 days.
                    if (Monday == "1")
                    {
                        DateTime dt = System.DateTime.Now;
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Tuesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(1);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Wednesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(2);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Thursday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(3);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Friday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(4);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Saturday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(5);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Sunday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(6);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else
                    {
                        // With no flag set, the result is the same weekday one week later.
                        DateTime dt = System.DateTime.Now.AddDays(7);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                }
                else if (strDay.ToLower() == "tuesday")
                {
                    // Tuesday's chain starts at Tuesday and ends with Monday, six days ahead;
                    // every later branch rotates the same way from its own weekday.
                    if (Tuesday == "1")
                    {
                        DateTime dt = System.DateTime.Now;
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Wednesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(1);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Thursday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(2);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Friday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(3);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Saturday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(4);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Sunday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(5);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Monday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(6);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else
                    {
                        DateTime dt = System.DateTime.Now.AddDays(7);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                }
                else if (strDay.ToLower() == "wednesday")
                {
                    // Example: on a Wednesday with only Monday set, Wednesday through Sunday fail
                    // and Monday returns today plus 5 days.
                    if (Wednesday == "1")
                    {
                        DateTime dt = System.DateTime.Now;
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Thursday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(1);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Friday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(2);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Saturday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(3);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Sunday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(4);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Monday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(5);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Tuesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(6);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else
                    {
                        DateTime dt = System.DateTime.Now.AddDays(7);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                }
                else if (strDay.ToLower() == "thursday")
                {
                    if (Thursday == "1")
                    {
                        DateTime dt = System.DateTime.Now;
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Friday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(1);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Saturday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(2);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Sunday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(3);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Monday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(4);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Tuesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(5);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Wednesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(6);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else
                    {
                        DateTime dt = System.DateTime.Now.AddDays(7);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                }
                else if (strDay.ToLower() == "friday")
                {
                    if (Friday == "1")
                    {
                        DateTime dt = System.DateTime.Now;
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Saturday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(1);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Sunday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(2);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Monday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(3);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Tuesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(4);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Wednesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(5);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Thursday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(6);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else
                    {
                        DateTime dt = System.DateTime.Now.AddDays(7);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                }
                else if (strDay.ToLower() == "saturday")
                {
                    if (Saturday == "1")
                    {
                        DateTime dt = System.DateTime.Now;
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Sunday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(1);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Monday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(2);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Tuesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(3);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Wednesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(4);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Thursday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(5);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Friday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(6);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else
                    {
                        DateTime dt = System.DateTime.Now.AddDays(7);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                }
                else if (strDay.ToLower() == "sunday")
                {
                    // Sunday is last in the list order but first among DayOfWeek values; here the
                    // chain runs Sunday, Monday and on to Saturday, six days ahead.
                    if (Sunday == "1")
                    {
                        DateTime dt = System.DateTime.Now;
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Monday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(1);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Tuesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(2);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Wednesday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(3);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Thursday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(4);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Friday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(5);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else if (Saturday == "1")
                    {
                        DateTime dt = System.DateTime.Now.AddDays(6);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                    else
                    {
                        DateTime dt = System.DateTime.Now.AddDays(7);
                        strResult = dt.Year + ":" + dt.Month + ":" + dt.Day;
                    }
                }

            }
            return strResult; 
        }

      
        /// <summary>
        /// Copies input into a new Hashtable assigned to ret. String values become new string
        /// instances and nested Hashtables are copied recursively. ArrayLists become new lists
        /// holding the same elements, and every other value, like every key, is added as is. With a
        /// null input, ret is left untouched. An exception is logged and leaves ret holding the
        /// entries copied before it.
        /// </summary>
        public static void HashTableClone(Hashtable input, ref Hashtable ret)
        {
            if (input != null)
            {
                try
                {
                    ret = new Hashtable();
                    foreach (DictionaryEntry element in input)
                    {
                        if (element.Value is String)
                        {
                            // Building the string from a char array produces a distinct object
                            // with equal content, so the copy does not share the string instance
                            // with the source.
                            ret.Add(element.Key, new String((element.Value.ToString()).ToCharArray()));
                        }

                        else if (element.Value is Hashtable)
                        {
                            Hashtable cloned = new Hashtable();
                            // The recursive call replaces cloned through ref, so the table created
                            // on the line above is dropped in favour of the filled copy.
                            HashTableClone(((Hashtable)element.Value), ref cloned);
                            ret.Add(element.Key, cloned);
                        }
                        else if (element.Value is ArrayList)
                            ret.Add(element.Key, new ArrayList(((ArrayList)element.Value)));
                        else
                            ret.Add(element.Key, element.Value);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [HashTableClone] [ " + ex.ToString() + " ]");
                }

            }                
        }

        /// <summary>
        /// Gives the current Windows user full control of the directory at path through two rules,
        /// written back in one SetAccessControl call. The first uses Set, which replaces this
        /// user's existing Allow rules on the directory with full control on the directory itself
        /// only. No exception is caught, so a missing directory or a lack of rights reaches the
        /// caller.
        /// </summary>
        public static void SetFullControlPermissionsToCurrentUser(string path)
        {
            //change permissions for the signed-in user for folder (SYSTEM and Administrators keep what it inherits)
            System.Security.Principal.SecurityIdentifier si = System.Security.Principal.WindowsIdentity.GetCurrent().User;
            System.Security.AccessControl.FileSystemAccessRule fsar = new System.Security.AccessControl.FileSystemAccessRule(si
                                                                        , System.Security.AccessControl.FileSystemRights.FullControl
                                                                        , System.Security.AccessControl.InheritanceFlags.None
                                                                        , System.Security.AccessControl.PropagationFlags.NoPropagateInherit
                                                                        , System.Security.AccessControl.AccessControlType.Allow
                                                                    );

            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(path);
            // Only the Access section (the DACL) is read, so owner and audit settings are neither
            // read nor written back.
            System.Security.AccessControl.DirectorySecurity acl = di.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);

            bool bModified;
            acl.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Set, fsar, out bModified);
            // A false result is only logged; the method goes on to add the second rule and write
            // the ACL.
            if (!bModified)
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Failed to give full-control permission to the current user for path] [ " + path + " ]");

            // InheritOnly means this entry grants nothing on the directory itself; through
            // ContainerInherit and ObjectInherit it is inherited by subfolders and files.
            System.Security.AccessControl.FileSystemAccessRule fsarChild = new System.Security.AccessControl.FileSystemAccessRule(si
                                                                        , System.Security.AccessControl.FileSystemRights.FullControl
                                                                        , System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit
                                                                        , System.Security.AccessControl.PropagationFlags.InheritOnly
                                                                        , System.Security.AccessControl.AccessControlType.Allow
                                                                    );
            bool bModified1;
            acl.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, fsarChild, out bModified1);
            if (!bModified1)
                LogWriter.MakeLogEntry("[Exception][ " + DateTime.Now.ToString() + " ] [Failed to give full-control permission inheritance to the current user for] [ " + path + " ]");

            // Nothing changes on disk until this call writes the modified DACL to the directory.
            di.SetAccessControl(acl);
        }

    }
}

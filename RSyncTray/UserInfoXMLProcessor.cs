/*
 * Saves and loads the path lists kept as files in the folder given by
 * PathOfConfigFiles.ApplicationdataFolderWithUsername(). writeExcludeListInXML writes
 * PathListXMLFile.xml, which the readers here parse: deserializeExcludeListFromXML refills the
 * three App lists, while the Extract methods return one list or copy the partial paths into a
 * line-per-entry file. Readers find entries by leaf element name alone (FullPath, PartialPath or
 * IncludeFolderPath), whatever list element holds them. writeExcludePatternList and
 * writeRestoreListInXML produce separate files. The write methods let failures reach the caller;
 * most readers swallow them and either return null or give up silently.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using System.IO;


using System.Windows;


using System.Xml;
using System.Xml.Linq;

namespace RSyncTray
{
    /// <summary>
    /// This class will deal with storing user's exclude, include and restore
    /// lists and extraction of them for furthur use.
    /// </summary>
    internal class UserInfoXMLProcessor
    {
        /// <summary>
        /// Rewrites PathListXMLFile.xml as one ExcludeList root holding three child lists, include
        /// folders first; a failure to write it reaches the caller.
        /// </summary>
        public static void writeExcludeListInXML(List<ExcludeList> ExcludeFullPathList,
            List<ExcludeList> IncludeList,List<ExcludeList> ExcludePartialPathList)
        {
            try
            {
                String m_StrFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\PathListXMLFile.xml";
                

                // A failure to empty the file is ignored here; the XmlTextWriter below opens the
                // same path and overwrites it, and its failure is the one that propagates.
                try
                {
                    File.WriteAllText(m_StrFilePath, string.Empty);
                }
                catch (Exception)
                { }

                XmlTextWriter oXmlTxtWriter = new XmlTextWriter(m_StrFilePath, System.Text.Encoding.UTF8);
                oXmlTxtWriter.Formatting = Formatting.Indented;
                oXmlTxtWriter.WriteStartDocument();
                // The root is named ExcludeList even though it also holds the include folders; the
                // readers match only leaf names, so the container names do not affect loading.
                oXmlTxtWriter.WriteStartElement("ExcludeList");

                oXmlTxtWriter.WriteStartElement("IncludeFolderList");
                
                foreach (var includeListItem in IncludeList)
                {
                    // Each item contributes only its FullName; an empty list still writes the
                    // IncludeFolderList element, with no children.
                    oXmlTxtWriter.WriteElementString("IncludeFolderPath", includeListItem.FullName);
                }

                oXmlTxtWriter.WriteEndElement();

                oXmlTxtWriter.WriteStartElement("FullPathExcludeList");
                foreach (var itemExcLst in ExcludeFullPathList)
                {
                    oXmlTxtWriter.WriteElementString("FullPath", itemExcLst.FullName);
                }
                oXmlTxtWriter.WriteEndElement();

                oXmlTxtWriter.WriteStartElement("PartialPathExcludeList");
                foreach (var itemExcLst in ExcludePartialPathList)
                {
                    oXmlTxtWriter.WriteElementString("PartialPath", itemExcLst.FullName);
                }
                oXmlTxtWriter.WriteEndElement();
                oXmlTxtWriter.WriteEndElement();
                oXmlTxtWriter.WriteEndDocument();
                oXmlTxtWriter.Flush();
                oXmlTxtWriter.Close();
            }
            catch (Exception)
            {
                // As in writeExcludePatternList, the caller learns that the lists were not saved.
                throw;
            }
        }

        public static void writeExcludePatternList(List<ExcludeList> PatternList)
        {
            // File.CreateText truncates any existing ExcludePatternsList.txt, and with no try
            // block any IO failure goes straight to the caller.
            StreamWriter outputFile = File.CreateText(PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ExcludePatternsList.txt");
			
            foreach (ExcludeList item in PatternList)
            {
                // One FullName per line, in list order, so the file reads back as one entry per
                // line.
                outputFile.WriteLine(item.FullName);
            }
            outputFile.Close();
        }

        public static void deserializeExcludeListFromXML()
        {
            try
            {
                String m_StrFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\PathListXMLFile.xml";
                
				
                // If the file is missing or not well-formed, Load throws before the App lists are
                // cleared, so they keep their earlier contents.
                XDocument xDoc = XDocument.Load(m_StrFilePath);
                
                if (xDoc != null)
                {
                    XElement xml = xDoc.Root;

                    // All three lists are cleared before refilling, so the file replaces, rather
                    // than adds to, whatever was loaded before.
                    App.FullPathExcludeList.Clear();
                    App.PartialPathExcludeList.Clear();
                    App.IncludeList.Clear();
                    
                    // Descendants excludes the root, so each list element is visited and its leaf
                    // children are matched by name; the leaves are visited too but have no child
                    // elements. A leaf placed directly under the root would therefore be skipped.
                    foreach (XElement elmnt in xml.Descendants())
                    {
                        foreach (var elmnt2 in elmnt.Elements())
                        {
                            if (elmnt2.Name == "FullPath")
                            {
                                ExcludeList newItem = new ExcludeList();
                                newItem.FullName = elmnt2.Value;

                                // Duplicates are dropped by exact, case-sensitive FullName
                                // comparison, keeping the first occurrence; Exists scans the whole
                                // list, so each add costs time linear in its size. For example,
                                // FullPath values C:\a, C:\a, C:\b give two entries.
                                if (!App.FullPathExcludeList.Exists(p => p.FullName == newItem.FullName))                                    
                                {
                                    App.FullPathExcludeList.Add(newItem);
                                }
                            }
                            else if (elmnt2.Name == "PartialPath")
                            {
                                ExcludeList newItem = new ExcludeList();
                                newItem.FullName = elmnt2.Value;
                                if (!App.PartialPathExcludeList.Exists(p=>p.FullName == newItem.FullName))
                                {
                                    App.PartialPathExcludeList.Add(newItem);
                                }
                            }
                            else if (elmnt2.Name == "IncludeFolderPath")
                            {
                                ExcludeList newItem = new ExcludeList();
                                newItem.FullName = elmnt2.Value;
                                if (!App.IncludeList.Exists(p => p.FullName == newItem.FullName))
                                {
                                    App.IncludeList.Add(newItem);
                                }
                            }  
                        }                        
                    }             
                }
            }
            catch(Exception)
            {}
        }

        public static List<ExcludeList> ExtractFullPathExcludeList()
        {
            try
            {
                String m_StrFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\PathListXMLFile.xml";

                // A new list is built on each call and the App lists are left untouched; unlike
                // deserializeExcludeListFromXML, duplicates are kept.
                List<ExcludeList> tmpFullPathExcludeList = new List<ExcludeList>();
				
                XDocument xDoc = XDocument.Load(m_StrFilePath);

                if (xDoc != null)
                {
                    XElement xml = xDoc.Root;

                    foreach (XElement elmnt in xml.Descendants())
                    {
                        foreach (var elmnt2 in elmnt.Elements())
                        {
                            if (elmnt2.Name == "FullPath")
                            {
                                ExcludeList newItem = new ExcludeList();
                                newItem.FullName = elmnt2.Value;
                                tmpFullPathExcludeList.Add(newItem);
                            }
                        }
                    }
                }

                return tmpFullPathExcludeList;
            }
            catch (Exception)
            {
                // Any failure, including a missing file, yields null rather than an empty list, so
                // callers must tell the two apart.
                return null;                
            }
        }

        #region stuff related to restore
        /// <summary>
        /// Writes RestoreListFile.txt as XML with a RestoreList root and FullPath elements giving
        /// target paths under LocalRestoreLocation. Each dictionary value tells whether the key is
        /// a file (true) or a folder (false).
        /// </summary>
        public static void writeRestoreListInXML(Dictionary<string, bool> RestoreList, string LocalRestoreLocation)
        {
            try
            {
                String m_StrFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\RestoreListFile.txt";
                // The writer overwrites any existing file, so the list holds only this call's
                // entries.
                XmlTextWriter oXmlTxtWriter = new XmlTextWriter(m_StrFilePath, System.Text.Encoding.UTF8);
                oXmlTxtWriter.Formatting = Formatting.Indented;
                oXmlTxtWriter.WriteStartDocument();
                oXmlTxtWriter.WriteStartElement("RestoreList");
                foreach (var item in RestoreList)
                {
                    string strRestoreFullPath = string.Empty;
                    string strRestoreFullPathForFolder = string.Empty;
                    
                    if (item.Value == true)
                    {//If it is a file, it will not have \\ ending
                        strRestoreFullPath = item.Key;
                    }                   
                    else //it is a folder, so a \\ ending is appended
                    {
                        strRestoreFullPath = item.Key + "\\";
                        strRestoreFullPathForFolder = item.Key;
                    }

                    string strFullFileNameWithPath = string.Empty;
                    // A backslash separator is added only when LocalRestoreLocation does not
                    // already end with one, so D:\R\ and D:\R give the same paths. A null location
                    // throws here and reaches the caller through the rethrow.
                    if (LocalRestoreLocation.EndsWith("\\"))
                    {
                        strFullFileNameWithPath = LocalRestoreLocation + strRestoreFullPath;
                        // A folder yields two entries, first its bare path and then the
                        // backslash-ended path written below, while a file yields one. For
                        // example, location D:\R with key docs and value false gives D:\R\docs
                        // then D:\R\docs\; key a.txt with value true gives D:\R\a.txt.
                        if (!String.IsNullOrEmpty(strRestoreFullPathForFolder))
                        {
                            strRestoreFullPathForFolder = LocalRestoreLocation + strRestoreFullPathForFolder;
                            oXmlTxtWriter.WriteElementString("FullPath", strRestoreFullPathForFolder);
                        }
                    }
                    else
                    {
                        strFullFileNameWithPath = LocalRestoreLocation + "\\" + strRestoreFullPath;
                        if (!String.IsNullOrEmpty(strRestoreFullPathForFolder))
                        {
                            strRestoreFullPathForFolder = LocalRestoreLocation + "\\" + strRestoreFullPathForFolder;
                            oXmlTxtWriter.WriteElementString("FullPath", strRestoreFullPathForFolder);
                        }
                    }

                    // This is written for every key, files and folders alike; for a folder it is
                    // the backslash-ended form.
                    oXmlTxtWriter.WriteElementString("FullPath", strFullFileNameWithPath);
                }
                oXmlTxtWriter.WriteEndElement();
                oXmlTxtWriter.WriteEndDocument();
                oXmlTxtWriter.Flush();
                oXmlTxtWriter.Close();
            }
            catch (Exception)
            {
                // The caller stops the restore and reports it, so no restore runs with a missing
                // or partial list.
                throw;
            }
        }

        /// <summary>
        /// Copies each PartialPath value from PathListXMLFile.xml into ExcludePatternsList.xml as
        /// plain lines; Create empties any older content first.
        /// </summary>
        public static void ExtractPartialPathExcludeList()
        {
            String m_StrFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\ExcludePatternsList.xml";
            String m_StrExcludeListFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\PathListXMLFile.xml";

            // FileMode.Create truncates the output before the source is read, so if
            // PathListXMLFile.xml cannot be loaded the output is left empty. Opening the output
            // happens outside the try, so a failure there reaches the caller.
            FileStream fs = new FileStream(m_StrFilePath, FileMode.Create);

            try
            {
                List<ExcludeList> tmpFullPathExcludeList = new List<ExcludeList>();

                XDocument xDoc = XDocument.Load(m_StrExcludeListFilePath);

                if (xDoc != null)
                {
                    XElement xml = xDoc.Root;

                    foreach (XElement elmnt in xml.Descendants())
                    {
                        foreach (var elmnt2 in elmnt.Elements())
                        {
                            if (elmnt2.Name == "PartialPath")
                            {
                                try
                                {
                                    // A new StreamWriter wraps the shared stream for each entry
                                    // and is flushed, not disposed, because disposing it would
                                    // close fs and stop later lines. Flushing puts each line into
                                    // fs before the next writer appends after it.
                                    StreamWriter writer = new StreamWriter(fs);
                                    writer.WriteLine(elmnt2.Value);
                                    writer.Flush();
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
            finally
            {
                // Closing fs in finally ends the file whether or not the load or any write failed.
                fs.Close();
            }
        }



        /// <summary>
        /// Uses the same traversal as ExtractFullPathExcludeList but matches IncludeFolderPath;
        /// duplicates are kept, and a failure gives null, not an empty list.
        /// </summary>
        public static List<ExcludeList> ExtractFullPathIncludeList()
        {
            try
            {
                String m_StrFilePath = PathOfConfigFiles.ApplicationdataFolderWithUsername() + "\\PathListXMLFile.xml";
                

                List<ExcludeList> tmpFullPathIncludeList = new List<ExcludeList>();

                XDocument xDoc = XDocument.Load(m_StrFilePath);

                if (xDoc != null)
                {
                    XElement xml = xDoc.Root;

                    foreach (XElement elmnt in xml.Descendants())
                    {
                        foreach (var elmnt2 in elmnt.Elements())
                        {
                            if (elmnt2.Name == "IncludeFolderPath")
                            {
                                ExcludeList newItem = new ExcludeList();
                                newItem.FullName = elmnt2.Value;
                                tmpFullPathIncludeList.Add(newItem);
                            }
                        }
                    }
                }

                // An empty list means the file loaded but held no include folders.
                return tmpFullPathIncludeList;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
}

/*
 * Keeps the last success and failure dates of named backup sets in three groups, SQL, EX and BL,
 * and saves them as one XML file. The constructor creates the three lists and then calls read(),
 * which fills them from the file if it exists. Callers merge new results through the update_*_item
 * methods and call write() to rewrite the file from the lists. read() and readItems() share one
 * XmlTextReader: readItems leaves it on the group's closing tag and read() goes on from there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

/// <summary>
/// One backup set's entry; each field maps to one attribute of a BackupSetName element.
/// </summary>
class AdvBkupStatItem
{
    public string m_sBSName;
    public string m_sSuccessDt;
    public string m_sFailedDt;
}

class CAdvBackupStatus
{
    public string m_sFilePath;
    public List<AdvBkupStatItem> m_SQL_status_list;
    public List<AdvBkupStatItem> m_EX_status_list;
    public List<AdvBkupStatItem> m_BL_status_list;

    public CAdvBackupStatus(string sPath)
    {
        m_SQL_status_list = new List<AdvBkupStatItem>();
        m_EX_status_list = new List<AdvBkupStatItem>();
        m_BL_status_list = new List<AdvBkupStatItem>();
        m_sFilePath = sPath;
        read();
    }

    // Updates the entry with the same backup set name or adds a new one
    private void update(ref List<AdvBkupStatItem> lst, AdvBkupStatItem item)
    {
        // Names match exactly and case-sensitively, and only the first match is changed; an
        // unmatched item is appended by reference, so later edits to that object show in the list.
        foreach (AdvBkupStatItem existing in lst)
        {
            if (existing.m_sBSName == item.m_sBSName)
            {
                // An empty success date keeps the stored one, while the failed date is always
                // replaced; for example stored success "A", incoming success "" and failed "B"
                // leave success "A", failed "B".
                if (item.m_sSuccessDt != "")
                {
                    existing.m_sSuccessDt = item.m_sSuccessDt;
                }
                existing.m_sFailedDt = item.m_sFailedDt;
                return;
            }
        }
        lst.Add(item);
    }

    public void read()
    {
        // A missing file leaves the lists as they are, which is empty when called from the
        // constructor.
        if (!File.Exists(m_sFilePath))
        {
            return;
        }

        XmlTextReader reader = null;
        try
        {
            reader = new XmlTextReader(m_sFilePath);
            // With no resolver, DTDs or external entities named in the file are not fetched.
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.None;
            while (reader.Read())
            {
                // A self-closing group such as <SQL/> has no closing tag, so readItems would run
                // on into the following groups.
                if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
                {
                    continue;
                }

                if (reader.Name == "SQL")
                {
                    readItems(reader, m_SQL_status_list);
                }
                else if (reader.Name == "EX")
                {
                    readItems(reader, m_EX_status_list);
                }
                else if (reader.Name == "BL")
                {
                    readItems(reader, m_BL_status_list);
                }
            }
        }
        finally
        {
            if (reader != null)
            {
                reader.Close();
            }
        }
    }

    /// <summary>
    /// Entries are appended with Add, not merged through update, so each read() call adds the
    /// file's entries to whatever the lists already hold.
    /// </summary>
    private static void readItems(XmlTextReader reader, List<AdvBkupStatItem> lst)
    {
        reader.Read();
        // Stops at the first end tag, the group's own, because write() emits each BackupSetName
        // with attributes only; an entry with child content would end the group early.
        while (reader.NodeType != XmlNodeType.EndElement)
        {
            // Entries without exactly three attributes are skipped; GetAttribute gives null for
            // any of the three names that is absent.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "BackupSetName" && reader.AttributeCount == 3)
            {
                AdvBkupStatItem item = new AdvBkupStatItem();
                item.m_sBSName = reader.GetAttribute("name");
                item.m_sSuccessDt = reader.GetAttribute("success_date");
                item.m_sFailedDt = reader.GetAttribute("failed_date");
                lst.Add(item);
            }
            reader.Read();
        }
    }

    public void write()
    {
        // Replaces the whole file, so entries removed from the lists vanish from it.
        XmlTextWriter writer = new XmlTextWriter(m_sFilePath, Encoding.UTF8);
        writer.Formatting = Formatting.Indented;
        writer.WriteStartDocument();
        writer.WriteStartElement("Vault");
        writeItems(writer, "SQL", m_SQL_status_list);
        writeItems(writer, "EX", m_EX_status_list);
        writeItems(writer, "BL", m_BL_status_list);
        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Flush();
        writer.Close();
    }

    private static void writeItems(XmlTextWriter writer, string elementName, List<AdvBkupStatItem> lst)
    {
        // An empty group is left out, so read() never meets a self-closing group tag written here.
        if (lst.Count <= 0)
        {
            return;
        }

        writer.WriteStartElement(elementName);
        foreach (AdvBkupStatItem item in lst)
        {
            writer.WriteStartElement("BackupSetName");
            writer.WriteAttributeString("name", item.m_sBSName);
            writer.WriteAttributeString("success_date", item.m_sSuccessDt);
            writer.WriteAttributeString("failed_date", item.m_sFailedDt);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    public void update_sql_item(AdvBkupStatItem item)
    {
        update(ref m_SQL_status_list, item);
    }

    public void update_ex_item(AdvBkupStatItem item)
    {
        update(ref m_EX_status_list, item);
    }

    public void update_bl_item(AdvBkupStatItem item)
    {
        update(ref m_BL_status_list, item);
    }
}

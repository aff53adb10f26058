/// <summary>
/// Init clears the exists flag and selection but leaves m_strXMLpath unchanged.
/// </summary>
class CBackupSetXML
{
    public string m_strXMLpath;
    public bool m_bXML_file_exist;
    public string m_SelectedItems;

    public void Init()
    {
        m_bXML_file_exist = false;
        m_SelectedItems = string.Empty;
    }
}

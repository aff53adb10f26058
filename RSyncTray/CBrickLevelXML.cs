/// <summary>
/// Init clears the exists flag, selected nodes, local path and mailbox folders, leaving
/// m_strXMLpath unchanged.
/// </summary>
class CBrickLevelXML
{
    public string m_strXMLpath;
    public bool m_bXML_file_exist;
    public string m_SelectedNodes;
    public string m_LocalPath;
    public string m_MailboxFolders;

    public void Init()
    {
        m_bXML_file_exist = false;
        m_SelectedNodes = string.Empty;
        m_LocalPath = string.Empty;
        m_MailboxFolders = string.Empty;
    }
}

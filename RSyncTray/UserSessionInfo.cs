/// <summary>
/// Holds the current session's user name, password, module name, address, port and two paths in
/// static fields, so one set of values is shared by all code in the process. Each property reads or
/// writes its field with no checks, and values stay null until something assigns them.
/// RsyncPortNumber reads and writes m_portNumber.
/// </summary>
class UserInfo
{
   static string m_userName;
   static string m_password;
   static string m_moduleName;
   static string m_ipAddress;
   static string m_portNumber;
   static string m_appDataPath;
   static string m_installationPath;
  
   public static string userName
   {
       get { return m_userName; }
       set { m_userName = value; }
   }

    public static string appDataPath
    {
        get { return m_appDataPath; }
        set { m_appDataPath = value; }
    }

    public static string installationPath
    {
        get { return m_installationPath; }
        set { m_installationPath = value; }
    }

   public static string password
   {
       get { return m_password; }
       set { m_password = value; }
   }

   public static string moduleName
   {
       get { return m_moduleName; }
       set { m_moduleName = value; }
   }

   public static string ipAddress
   {
       get { return m_ipAddress; }
       set { m_ipAddress = value; }
   }

   public static string RsyncPortNumber
   {
       get { return m_portNumber; }
       set { m_portNumber = value; }
   }
}

/*
 * Holds one client's native handle and its FileStream as public fields, with no behavior of its
 * own.
 */
using System.Security;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using System.Security.AccessControl;

//client code
public class Client
{
    public SafeFileHandle handle;
    public FileStream stream;
}

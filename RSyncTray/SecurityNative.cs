/*
 * Advapi32 imports for filling in a SECURITY_DESCRIPTOR: InitializeSecurityDescriptor must run
 * first, with revision 1, before SetSecurityDescriptorDacl, and a present but zero Dacl there
 * grants every user full access.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

[SuppressUnmanagedCodeSecurity]
public class SecurityNative
{
    [DllImport("Advapi32.dll", SetLastError=true)]
    public static extern bool SetSecurityDescriptorDacl(ref SECURITY_DESCRIPTOR sd, [MarshalAs(UnmanagedType.Bool)] bool bDaclPresent, IntPtr Dacl, [MarshalAs(UnmanagedType.Bool)] bool bDaclDefaulted);

    [DllImport("Advapi32.dll", SetLastError=true)]
    public static extern bool InitializeSecurityDescriptor(out SECURITY_DESCRIPTOR sd, int dwRevision);
}

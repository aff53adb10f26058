/*
 * Declares the kernel32 calls and Win32 constants that a named-pipe server and its clients use. In
 * Win32, a server handle from CreateNamedPipe is connected with ConnectNamedPipe and then read and
 * written with ReadFile and WriteFile. It is flushed with FlushFileBuffers before
 * DisconnectNamedPipe so the client can read everything written, and is finally released with
 * CloseHandle. Clients open the same pipe name with CreateFile, after WaitNamedPipe when every
 * instance is busy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

/// <summary>
/// Skips the code-access security stack walk on each call into these imports.
/// </summary>
[SuppressUnmanagedCodeSecurity]
public class NamedPipeServerNative
{
    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern bool FlushFileBuffers(IntPtr hHandle);

    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern bool DisconnectNamedPipe(IntPtr hHandle);

    /// <summary>
    /// Holds the Win32 file-not-found code (2), which CreateFile reports when no pipe of that name
    /// exists.
    /// </summary>
    public const ulong ERROR_CANNOT_CONNECT_TO_PIPE = 2L;

    public const ulong ERROR_MORE_DATA = 0xeaL;

    public const ulong ERROR_NO_DATA = 0xe8L;

    public const ulong ERROR_PIPE_BUSY = 0xe7L;

    /// <summary>
    /// ConnectNamedPipe fails with this code when a client connected between CreateNamedPipe and
    /// the call, which still counts as connected.
    /// </summary>
    public const ulong ERROR_PIPE_CONNECTED = 0x217L;

    public const ulong ERROR_PIPE_LISTENING = 0x218L;

    public const ulong ERROR_PIPE_NOT_CONNECTED = 0xe9L;

    public const ulong ERROR_SUCCESS = 0L;

    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern uint GetLastError();

    /// <summary>
    /// CreateFile and CreateNamedPipe return a handle equal to new IntPtr(-1) on failure.
    /// </summary>
    public const int INVALID_HANDLE_VALUE = -1;

    public const uint NMPWAIT_NOWAIT = 1;

    public const uint NMPWAIT_USE_DEFAULT_WAIT = 0;

    public const uint NMPWAIT_WAIT_FOREVER = uint.MaxValue;

    public const uint PIPE_UNLIMITED_INSTANCES = 0xff;

    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern IntPtr CreateFile(string lpFileName, FileDesiredAccess dwDesiredAccess, FileShareMode dwShareMode, IntPtr fileSecurityAttributes, FileCreationDisposition dwCreationDisposition, uint dwFlagsAndAttributes, uint hTemplateFile);

    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern IntPtr CreateNamedPipe(string lpName, PipeOpenMode dwOpenMode, PipeMode dwPipeMode, uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut, IntPtr pipeSecurityAttributes);

    /// <summary>
    /// With a zero lpOverlapped the call blocks until a client connects.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern bool ConnectNamedPipe(IntPtr hHandle, IntPtr lpOverlapped);

    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern bool WaitNamedPipe(string name, int timeout);

    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern bool SetNamedPipeHandleState(IntPtr hHandle, ref PipeMode lpMode, IntPtr lpMaxCollectionCount, IntPtr lpCollectDataTimeout);

    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern bool ReadFile(IntPtr hHandle, byte[] lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern bool WriteFile(IntPtr hHandle, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

    [DllImport("kernel32.dll", SetLastError=true)]
    public static extern bool CloseHandle(IntPtr hHandle);
}

/*
 * Finds the user signed in at the console through that session's token, and can start a program
 * under that token. It reads the token owner's SID from the TOKEN_USER data, and launches only
 * when it matches the expected SID. Each public method gets a fresh token and closes it in a
 * finally block, so no handle outlives a call.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace Nortalor.Installer.CustomActions
{
    /// <summary>
    /// The user signed in at the console, and programs started as that user rather than as the
    /// account that runs the setup.
    /// </summary>
    internal static class ImpersonateUtils
    {
        private const int TokenUser = 1;

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int infoClass, IntPtr info, int length, out int returned);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateProcessAsUserW")]
        private static extern bool CreateProcessAsUser(IntPtr token, string application, StringBuilder commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint flags, IntPtr environment, string directory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        private static IntPtr GetActiveUserToken()
        {
            // Throws when no user is signed in at the console, or when this process lacks the
            // privilege WTSQueryUserToken requires. The caller owns the returned token and must
            // close it.
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out IntPtr token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return token;
        }

        private static string GetSID(IntPtr token)
        {
            // 256 bytes holds a TOKEN_USER with its SID. If GetTokenInformation reports the buffer
            // too small, this throws a Win32Exception.
            IntPtr info = Marshal.AllocHGlobal(256);
            try
            {
                if (!GetTokenInformation(token, TokenUser, info, 256, out _))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                // TOKEN_USER begins with the address of the user's SID.
                return new SecurityIdentifier(Marshal.ReadIntPtr(info)).Value;
            }
            finally
            {
                // SecurityIdentifier has already copied the SID by now, so freeing the buffer is
                // fine.
                Marshal.FreeHGlobal(info);
            }
        }

        /// <summary>
        /// The SID of the user signed in at the console.
        /// </summary>
        public static string GetActiveUserSID()
        {
            IntPtr token = GetActiveUserToken();
            try
            {
                return GetSID(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Starts the program as the signed-in user whose SID is given, in the program's folder.
        /// </summary>
        public static void LaunchWithSID(string sid, string exe)
        {
            IntPtr token = GetActiveUserToken();
            try
            {
                // The launch is refused unless the console user is still the one whose SID the
                // caller expects.
                if (GetSID(token) != sid)
                    throw new InvalidOperationException($"{sid} is not the signed-in user.");
                // cb must hold the structure's size for the call to accept it. The desktop names
                // the interactive one, so the program's windows appear to the user.
                var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                // The command line is the quoted path, so folders with spaces still parse. It is
                // passed as a StringBuilder because CreateProcessAsUserW may write into that
                // buffer. The process inherits this process's environment.
                if (!CreateProcessAsUser(token, exe, new StringBuilder($"\"{exe}\""), IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, Path.GetDirectoryName(exe), ref startupInfo, out PROCESS_INFORMATION process))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                // The program is not waited on, so both handles are closed straight away.
                CloseHandle(process.hThread);
                CloseHandle(process.hProcess);
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}

using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace Tools.ModelExchanger.Plugins.Common.IO
{
    /// <summary>
    /// Declares native methods, structures and constants from the native Win32 interface.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Sentinel that handle-returning native calls such as GetStdHandle give back on failure;
        /// compare returned handles against this, not against zero.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new(-1);

        /// <summary>
        /// Prints a Win32 error code as a string
        /// </summary>
        /// <returns>A text description of the error</returns>
        public static string GetLastErrorAsString()
        {
            //Get the last error
            int errorCode = Marshal.GetLastWin32Error();

            //Create a Win32 exception from the last exception
            Win32Exception? win32Ex = new(errorCode);

            //Return the text
            return win32Ex.Message;
        }

        /// <summary>
        /// Returns the executable file name (not a full path) of the process that started this one,
        /// or null when the parent is not found in the snapshot.
        /// </summary>
        public static string? GetParentProcessAssemblyName()
        {
            // Stays -1 when this process is not found; no process has id -1, so the second pass
            // then finds nothing and the method returns null.
            int parentPID = -1;
            // The snapshot handle is closed before each return. If the snapshot call fails, the
            // Process32 calls get an invalid handle, return false, and the method returns null.
            IntPtr handle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);

            // Process32First rejects the structure unless dwSize holds its exact marshalled size,
            // so this must be set before the first call.
            PROCESSENTRY32 processInfo = new()
            {
                dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32))
            };

            int thisProcessId = GetCurrentProcessId();

            // The entry filled by Process32First is never checked: each loop calls Process32Next
            // before comparing, so the first process in the snapshot is skipped in both passes.
            if (Process32First(handle, ref processInfo))
            {
                // The loop does not stop at a match, so the whole list is read, and a later entry
                // with the same id would overwrite parentPID.
                while (Process32Next(handle, ref processInfo))
                {
                    if (processInfo.th32ProcessID == thisProcessId)
                    {
                        parentPID = (int)processInfo.th32ParentProcessID;
                    }
                }
            }

            // Calling Process32First again on the same snapshot rewinds it to the start for the
            // second pass.
            if (Process32First(handle, ref processInfo))
            {
                while (Process32Next(handle, ref processInfo))
                {
                    if (processInfo.th32ProcessID == parentPID)
                    {
                        // szExeFile holds at most 260 characters, as set by SizeConst on
                        // PROCESSENTRY32.
                        CloseHandle(handle);
                        return processInfo.szExeFile;
                    }
                }
            }
            // Also returned when the parent has already exited, since it is then missing from the
            // snapshot.
            CloseHandle(handle);
            return null;
        }

        #region Kernel 32

        /// <summary>
        /// Writes a character string to a rectangle in the console buffer.
        /// </summary>
        /// <param name="hConsoleOutput">A handle to the console screen buffer.</param>
        /// <param name="lpCharacter">A pointer to the character or unicode string that is to be written to the screen buffer.</param>
        /// <param name="nLength">The number of characters to be used. </param>
        /// <param name="dwWriteCoord">The coordinates of the first cell in the console screen buffer to which characters will be written.</param>
        /// <param name="lpNumberOfCharsWritten">A pointer to the variable that receives the number of characters actually written.</param>
        /// <returns>If the function succeeds, the return value is nonzero.</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteConsoleOutputCharacter(
            IntPtr hConsoleOutput,
            StringBuilder lpCharacter,
            uint nLength,
            COORD dwWriteCoord,
            out uint lpNumberOfCharsWritten);

        /// <summary>
        /// Retrieves information about MS-DOS device names.
        /// The function can also retrieve a list of all existing MS-DOS device names.
        /// </summary>
        /// <param name="lpDeviceName">An MS-DOS device name string specifying the target of the query.
        /// The device name cannot have a trailing backslash; for example, use "C:"
        /// instead of "C:\". This parameter can be <b>NULL</b>. In that case,
        /// the function will store a list of all existing MS-DOS device names
        /// into the buffer pointed to by lpTargetPath.</param>
        /// <param name="lpTargetPath">A pointer to a buffer that will receive the result of the query. The function fills this buffer as a list of null-terminated strings. The final null-terminated string is followed by an additional NULL.</param>
        /// <param name="ucchMax">The maximum number of characters that can be stored into the buffer pointed to by lpTargetPath.</param>
        /// <returns>
        /// If the function succeeds, the return value is the number of TCHARs stored into the buffer
        /// pointed to by lpTargetPath.
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern uint QueryDosDevice(string lpDeviceName,
           StringBuilder lpTargetPath, int ucchMax);

        /// <summary>
        ///     Retrieves extended information about the specified console screen buffer.
        /// </summary>
        /// <param name="hConsoleOutput">
        ///     A handle to the console screen buffer. The handle must have the
        ///     <see cref="FileAccess.GenericRead" /> access right. For more information,
        ///     see <a href="https://learn.microsoft.com/en-us/windows/console/console-buffer#console-buffer-security-and-access-rights">Console Buffer Security and Access Rights</a>.
        /// </param>
        /// <param name="ConsoleScreenBufferInfo">
        ///     A pointer to a <see cref="CONSOLE_SCREEN_BUFFER_INFO_EX" /> structure that receives information about the console screen buffer.
        /// </param>
        /// <returns>
        ///     If the function succeeds, the return value is a nonzero value.
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetConsoleScreenBufferInfoEx(
    IntPtr hConsoleOutput,
    ref CONSOLE_SCREEN_BUFFER_INFO_EX ConsoleScreenBufferInfo);

        /// <summary>
        /// Function that retrieves a handle to the specified standard device (standard input, standard output,
        /// or standard error).
        /// </summary>
        /// <param name="nStdHandle">
        /// <para>The standard device for which to return the handle. This parameter can be one of the following values.</para>
        /// <para>Value
        /// Meaning
        /// STD_ERROR_HANDLE ((DWORD)-12)
        /// The standard error device. Initially, this is the active console screen buffer, CONOUT$.
        /// STD_INPUT_HANDLE ((DWORD)-10)
        /// The standard input device. Initially, this is the active console screen buffer, CONIN$.
        /// STD_OUTPUT_HANDLE ((DWORD)-11)
        /// The standard output device. Initially, this is the active console screen buffer, CONOUT$.</para>
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value is a handle to the specified device, or a redirection
        /// handle, if standard handles have been redirected. If the function fails, the return value is INVALID_HANDLE_VALUE.
        /// If an application does not have associated standard handles, such as a service running on an interactive desktop,
        /// and has not redirected them, the return value is NULL.
        /// </returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetStdHandle(
            int nStdHandle
        );

        /// <summary>
        /// Retrieves the calling thread's last-error code value. The last-error code is maintained on a per-thread basis.
        /// Multiple threads do not overwrite each other's last-error code.
        /// </summary>
        /// <returns>
        /// The return value is the calling thread's last-error code.
        /// </returns>
        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();

        // https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-formatmessage
        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern uint FormatMessage(
            uint dwFlags,
            IntPtr lpSource,
            uint dwMessageId,
            uint dwLanguageId,
            ref IntPtr lpBuffer,
            uint nSize,
            IntPtr pArguments
            );

        /// <summary>
        /// Flag values for FormatMessage. They can be combined with bitwise OR because each one
        /// uses a separate bit.
        /// </summary>
        private const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
        private const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        private const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        private const uint FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000;
        private const uint FORMAT_MESSAGE_FROM_HMODULE = 0x00000800;
        private const uint FORMAT_MESSAGE_FROM_STRING = 0x00000400;

        /// <summary>
        /// Closes handles such as the one from CreateToolhelp32Snapshot. A nonzero return means
        /// success.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        public static extern bool Process32Next(
            IntPtr hSnapshot,
            ref PROCESSENTRY32 lppe
        );

        [DllImport("kernel32.dll")]
        public static extern bool Process32First(
            IntPtr hSnapshot,
            ref PROCESSENTRY32 lppe
        );

        [DllImport("kernel32.dll")]
        public static extern int GetCurrentProcessId();

        [DllImport("kernel32.dll")]
        public static extern void DebugBreakProcess(uint dwProcessHandle);

        [DllImport("kernel32.dll")]
        public static extern void DebugBreak();

        [DllImport("kernel32.dll")]
        public static extern IntPtr CreateToolhelp32Snapshot(
            uint dwFlags,
            int th32ProcessID
        );
        /// <summary>
        /// Passed as dwFlags to CreateToolhelp32Snapshot so the snapshot lists all processes;
        /// th32ProcessID is then ignored.
        /// </summary>
        public const uint TH32CS_SNAPPROCESS = 0x00000002;

        [DllImport("kernel32.dll")]
        public static extern void SetStdHandle(uint nStdHandle, IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AllocConsole();

        // https://learn.microsoft.com/en-us/windows/console/attachconsole
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool AttachConsole(
            int processId
        );

        /// <summary>
        /// This is the uint form of -1. AttachConsole takes an int, so the value has to be cast
        /// with unchecked((int)...) when passed.
        /// </summary>
        public const uint ATTACH_PARENT_PROCESS = 0xFFFFFFFF;

        // https://learn.microsoft.com/en-us/windows/console/getstdhandle
        public const int STD_OUTPUT_HANDLE = -11;

        /// <summary>
        /// Win32 error codes, to compare with Marshal.GetLastWin32Error after a call declared with
        /// SetLastError = true.
        /// </summary>
        public const int ERROR_ACCESS_DENIED = 0x00000005;
        public const int ERROR_INVALID_HANDLE = 0x00000006;
        public const int ERROR_INVALID_PARAMETER = 0x00000057;

        #endregion

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetConsoleWindow();

        [DllImport("kernel32.dll")]
        public static extern int GetConsoleOutputCP();

        [DllImport("user32.dll")]
        public static extern void SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReadConsoleOutput(
          nint hConsoleOutput,
           IntPtr lpBuffer,
            COORD dwBufferSize,
            COORD dwBufferCoord,
            ref SMALL_RECT lpReadRegion);
        /// <summary>
        /// Layout must match the native COORD structure: two 16-bit values, X first.
        /// </summary>
        public struct COORD
        {
            public short X;
            public short Y;
        }

        /// <summary>
        /// Layout must match the native SMALL_RECT structure: four 16-bit values in this order.
        /// Right and Bottom are inclusive cell coordinates.
        /// </summary>
        public struct SMALL_RECT
        {
            public short Left;
            public short Top;
            public short Right;
            public short Bottom;
        }
        /// <summary>
        /// Native COLORREF layout: 0x00BBGGRR, red in the low byte. For example, RGB(255, 128, 0)
        /// gives 0x000080FF. The alpha channel of Color is dropped.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COLORREF
        {
            public uint ColorDWORD;

            public COLORREF(int r, int g, int b)
                : this(Color.FromArgb(r, g, b))
            {
            }

            public COLORREF(Color color)
            {
                // The shifts place green at bits 8 to 15 and blue at bits 16 to 23, and the top
                // byte stays zero.
                ColorDWORD = color.R + ((uint)color.G << 8) + ((uint)color.B << 16);
            }

            public Color GetColor()
            {
                // The masks reverse the packing done in the constructor, so GetColor returns a
                // fully opaque color.
                return Color.FromArgb(0xff & (int)ColorDWORD,
                    (0xff00 & (int)ColorDWORD) >> 8, (0xff0000 & (int)ColorDWORD) >> 16);
            }

            public void SetColor(Color color)
            {
                ColorDWORD = color.R + ((uint)color.G << 8) + ((uint)color.B << 16);
            }
        }

        public const int STD_INPUT_HANDLE = -10;
        public const int STD_ERROR_HANDLE = -12;
        /// <summary>
        /// Matches the SizeConst of szExeFile and the 260 limit used by
        /// PathProvider.ValidatePathLength.
        /// </summary>
        public const uint MAX_PATH = 260;

        /// <summary>
        /// Field order and types must match the native PROCESSENTRY32. th32DefaultHeapID is IntPtr
        /// because its size differs between 32-bit and 64-bit processes.
        /// </summary>
        public struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;
            /// <summary>
            /// ByValTStr uses the default ANSI character set for this struct, so the name is read
            /// as 260 single-byte characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }

        /// <summary>
        /// Before GetConsoleScreenBufferInfoEx is called, cbSize must be set to Marshal.SizeOf of
        /// this struct, or the call fails.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CONSOLE_SCREEN_BUFFER_INFO_EX
        {
            public uint cbSize;
            public COORD dwSize;
            public COORD dwCursorPosition;
            public ushort wAttributes;
            public SMALL_RECT srWindow;
            public COORD dwMaximumWindowSize;
            public ushort wPopupAttributes;
            /// <summary>
            /// The default bool marshalling is a 4-byte Win32 BOOL, which matches the native field.
            /// </summary>
            public bool bFullscreenSupported;
            /// <summary>
            /// There are exactly 16 console palette entries. The array must have that length before
            /// marshalling, or the call fails.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public COLORREF[] ColorTable;
        }
    }
}

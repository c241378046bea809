/*
 * Locates, queries, stops and starts a separate desktop program through Win32 window messages and
 * Process.Start. Window lookups go only by window class name, using FindWindow. GetPort asks the
 * found window for a port with a custom message, and TerminateWindowExt posts WM_QUIT to it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using IUbsUsbManager = ZalviRia.ServiceContracts.IUbsUsbManager;

// ReSharper disable once CheckNamespace

namespace ZalviRia
{
    public class XUbsUsbManager : IUbsUsbManager
    {
        private const int WM_QUIT = 0x12;
        /// <summary>
        /// Private message in the WM_USER range (0x400 and up); the window's reply, the SendMessage
        /// result, is read as the port number.
        /// </summary>
        private const int WM_LISTENPORT = 0x441;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool FindWindowExt(string className)
        {
            return FindWindow(className, null) != IntPtr.Zero;
        }

        public void TerminateWindowExt(string className)
        {
            var uWnd = FindWindow(className, null);
            if (uWnd != IntPtr.Zero)
            {
                // Posted rather than sent, so this returns at once without waiting for the window
                // to close; a missing window is silently ignored.
                PostMessage(uWnd, WM_QUIT, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public int GetPort(string className)
        {
            int pPort = -1;
            var uWnd = FindWindow(className, null);
            if (uWnd != IntPtr.Zero)
            {
                // SendMessage blocks until the window has handled the message, and its
                // pointer-sized result is cast to int. The port stays -1 when no window of that
                // class exists.
                pPort = (int)SendMessage(uWnd, WM_LISTENPORT, IntPtr.Zero,
                            IntPtr.Zero);
            }
            return pPort;
        }

        /// <summary>
        /// Starts the executable with the -nobrowser argument and its own folder as working
        /// directory, then returns Process.Start's result at once without waiting on the process.
        /// </summary>
        public bool StartAndWaitForRedirector(string exePath, int timeout)
        {
            return new Process
            {
                StartInfo =
                {
                    FileName = exePath,

                    WorkingDirectory =
                        Path.GetDirectoryName(exePath),
                    Arguments = " -nobrowser"
                }
            }.Start();
        }
    }
}

/*
 * Declares two P/Invoke overloads of the Win32 SendMessage function from user32.dll, one taking
 * integer parameters and one taking pointer-sized parameters.
 */
using System.Runtime.InteropServices;
namespace IMLibrary4
{
    public class API
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern System.IntPtr SendMessage(System.IntPtr hWnd, int msg, int wParam, int lParam);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(System.IntPtr hWnd, int message, System.IntPtr wParam, System.IntPtr lParam);
    }
}

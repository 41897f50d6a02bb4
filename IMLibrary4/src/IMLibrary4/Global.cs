/*
 * Builds one shared resource manager for the executing assembly and shows OK-only information
 * message boxes, taking the resource base name and the caption from string-table entries.
 */
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Runtime.CompilerServices;
using ResourceStrings;

namespace IMLibrary4
{
    public sealed class Global
    {
        public static ResourceManager ResMan;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MsgShow(string msg)
        {
            MessageBox.Show(msg, StringTable.GetString(2244), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static Global()
        {
            // Set in the static constructor, so ResMan exists before any member of Global is first
            // used.
            ResMan = new ResourceManager(StringTable.GetString(2252), Assembly.GetExecutingAssembly());
        }
    }
}

using System.Drawing;
using System.IO;

namespace IMLibrary4
{
    public class FileIcon
    {
        /// <summary>
        /// The icon of a file: the one its path is associated with, or, for an extension alone (a
        /// file not received yet), the plain application icon.
        /// </summary>
        public static Icon GetFileIcon(string fileName)
        {
            if (File.Exists(fileName))
                return Icon.ExtractAssociatedIcon(fileName);
            return SystemIcons.Application;
        }
    }
}

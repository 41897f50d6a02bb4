using System;
using IMLibrary4.Operation;

namespace IMLibrary4.Net
{
    /// <summary>
    /// A file being transferred: what a message tells of it, where it lies and how much has moved.
    /// </summary>
    public class TFileInfo
    {
        public string Name;
        public long Length;
        public string Extension;
        public string MD5;
        public string fullName;
        public long CurrLength;

        /// <summary>
        /// Readable size of Length.
        /// </summary>
        public string LengthStr
        {
            get { return Calculate.GetSizeStr(Length); }
        }
    }

    public class fileTransmitEvnetArgs : EventArgs
    {
        public TFileInfo fileInfo;

        public fileTransmitEvnetArgs(TFileInfo fileInfo)
        {
            this.fileInfo = fileInfo;
        }
    }
}

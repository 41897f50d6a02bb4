/*
 * Base of the file transfer clients: it holds the file being moved, the meeting point and the
 * block state the subclasses share, and it raises the transfer events. The sending constructor
 * reads the file's name, length, extension and hash. Both constructors use that hash as
 * SessionKey, so the two ends of one file register under the same key. Connection and completion
 * are remembered, so a handler added after either still hears of it.
 */
using System.IO;
using System.Net;
using IMLibrary4.Net.TCP;
using IMLibrary4.Security;

namespace IMLibrary4.Net
{
    /// <summary>
    /// What the file transfer clients share: the file, the server, the block being moved and the
    /// events that report the transfer.
    /// </summary>
    public class FileTransmitBase : UDPP2PTransmit
    {
        public delegate void fileTransmitEventHandler(object sender, fileTransmitEvnetArgs e);

        public event fileTransmitEventHandler fileTransmitting;
        public event fileTransmitEventHandler fileTransmitOutTime;
        public event fileTransmitEventHandler fileTransmitBefore;
        public event fileTransmitEventHandler fileAllowResume;
        public event fileTransmitEventHandler fileElseTransmiting;

        public bool IsSend;
        public TFileInfo TFileInfo;
        public bool IsConnected;
        public TCPClient tcpClient;

        protected int mtu;
        protected byte[] buffer;
        protected byte[] fileBlock;
        protected FileStream FS;
        /// <summary>
        /// TcpImageFileClient keeps here the number of bytes moved within the current block.
        /// </summary>
        protected long CurrRecLength;
        /// <summary>
        /// Size in bytes of the block read from or written to disk at once; TcpImageFileClient
        /// splits it into chunks of mtu bytes on the wire.
        /// </summary>
        protected int maxReadWriteFileBlock = 102400;
        protected long currGetPos;
        protected bool isTransmit;
        protected string CacheFile;

        /// <summary>
        /// Sends the file at fullFileName.
        /// </summary>
        public FileTransmitBase(IPEndPoint serverEP, string fullFileName)
            : this(serverEP, new TFileInfo())
        {
            FileInfo fi = new FileInfo(fullFileName);
            this.TFileInfo.Name = fi.Name;
            this.TFileInfo.Length = fi.Length;
            this.TFileInfo.Extension = fi.Extension;
            this.TFileInfo.fullName = fullFileName;
            this.TFileInfo.MD5 = Hasher.GetMD5Hash(fullFileName);
            // This assignment is needed again because the chained constructor set SessionKey from
            // the empty TFileInfo before the hash was known.
            this.SessionKey = this.TFileInfo.MD5;
            this.IsSend = true;
        }

        /// <summary>
        /// Receives the file tFileInfo describes.
        /// </summary>
        public FileTransmitBase(IPEndPoint serverEP, TFileInfo tFileInfo)
        {
            this.ServerEP = serverEP;
            this.TFileInfo = tFileInfo;
            this.SessionKey = tFileInfo.MD5;
        }

        // The TCP clients connect in their constructors, before a caller can add handlers: a handler
        // added after the connection or the end of the transfer is told of it at once.
        private fileTransmitEventHandler connectedHandlers, transmittedHandlers;
        private bool hasConnected, hasTransmitted;

        public event fileTransmitEventHandler fileTransmitConnected
        {
            add { Add(ref connectedHandlers, value, ref hasConnected); }
            remove { lock (this) connectedHandlers -= value; }
        }

        public event fileTransmitEventHandler fileTransmitted
        {
            add { Add(ref transmittedHandlers, value, ref hasTransmitted); }
            remove { lock (this) transmittedHandlers -= value; }
        }

        private void Add(ref fileTransmitEventHandler handlers, fileTransmitEventHandler value, ref bool happened)
        {
            // Adding and checking under the same lock as Happen means that, for one raising, a
            // handler is called once whether it is added before or after. Either it is in Happen's
            // snapshot, or it sees the flag already set.
            lock (this)
            {
                handlers += value;
                if (!happened)
                    return;
            }
            value(this, new fileTransmitEvnetArgs(this.TFileInfo));
        }

        private void Happen(ref fileTransmitEventHandler handlers, ref bool happened)
        {
            fileTransmitEventHandler now;
            lock (this)
            {
                happened = true;
                now = handlers;
            }
            // Handlers run outside the lock, so the lock is not held while their code runs.
            Raise(now);
        }

        protected void OnFileTransmitConnected()
        {
            Happen(ref connectedHandlers, ref hasConnected);
        }

        protected void OnFileTransmitting()
        {
            Raise(fileTransmitting);
        }

        protected void OnFileTransmitted()
        {
            Happen(ref transmittedHandlers, ref hasTransmitted);
        }

        protected void OnFileTransmitBefore()
        {
            Raise(fileTransmitBefore);
        }

        protected void Raise(fileTransmitEventHandler handler)
        {
            // Every raise passes the shared TFileInfo itself, so handlers read the current
            // CurrLength.
            if (handler != null)
                handler(this, new fileTransmitEvnetArgs(this.TFileInfo));
        }
    }
}

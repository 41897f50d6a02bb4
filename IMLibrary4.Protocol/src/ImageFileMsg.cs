/*
 * Extends Element with a message type, a name, an extension, two lengths, an MD5 string and a byte
 * block, all stored exactly as given. Its only behaviour is setting the offline-save flag when an
 * instance is constructed.
 */
using System.Net.Sockets;

namespace IMLibrary4.Protocol
{
    public class ImageFileMsg:Element
    {
        /// <summary>
        /// Instances are marked for offline saving from the start, unlike the base default of
        /// false, and callers can still clear the flag afterwards.
        /// </summary>
        public ImageFileMsg()
        {
            IsSaveAsOfflineMsg = true;
        }
        private MessageType _MessageType;
        public MessageType MessageType
        {
            get { return _MessageType; }
            set { _MessageType = value; }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private long _Length;
        public long Length
        {
            get { return _Length; }
            set { _Length = value; }
        }

        /// <summary>
        /// Length and LastLength are separate values, and nothing here keeps them consistent with
        /// each other or with the size of fileBlock.
        /// </summary>
        private long _LastLength;
        public long LastLength
        {
            get { return _LastLength; }
            set { _LastLength = value; }
        }

        private string _MD5;
        public string MD5
        {
            get { return _MD5; }
            set { _MD5 = value; }
        }

        private string _Extension;
        public string Extension
        {
            get { return _Extension; }
            set { _Extension = value; }
        }

        /// <summary>
        /// The getter returns the stored array reference itself, so changes a caller makes to its
        /// contents show through this object.
        /// </summary>
        private byte[] _fileBlock;
        public byte[] fileBlock
        {
            get { return _fileBlock; }
            set { _fileBlock = value; }
        }
    }
}

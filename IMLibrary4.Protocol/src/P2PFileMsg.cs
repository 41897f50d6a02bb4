/*
 * Extends Element with file details and two endpoint pairs, each an IPAddress with a separate int
 * port. Every value is stored without validation.
 */
using System.Net;

namespace IMLibrary4.Protocol
{
    /// <summary>
    /// This type never sets IsSaveAsOfflineMsg, so it keeps the base default of false.
    /// </summary>
    public class P2PFileMsg:Element
    {
        private string _MD5;
        public string MD5
        {
            get { return _MD5; }
            set { _MD5 = value; }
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

        private string _Extension;
        public string Extension
        {
            get { return _Extension; }
            set { _Extension = value; }
        }

        /// <summary>
        /// The address and port are separate properties that nothing combines, and nothing checks
        /// the port against the 0 to 65535 range an IPEndPoint requires.
        /// </summary>
        private IPAddress _remoteIP;
        public IPAddress remoteIP
        {
            get { return _remoteIP; }
            set { _remoteIP = value; }
        }

        private int _remotePort;
        public int remotePort
        {
            get { return _remotePort; }
            set { _remotePort = value; }
        }

        /// <summary>
        /// The local pair mirrors the remote pair, and both stay null and zero until a caller sets
        /// them.
        /// </summary>
        private IPAddress _LocalIP;
        public IPAddress LocalIP
        {
            get { return _LocalIP; }
            set { _LocalIP = value; }
        }

        private int _LocalPort;
        public int LocalPort
        {
            get { return _LocalPort; }
            set { _LocalPort = value; }
        }
    }
}

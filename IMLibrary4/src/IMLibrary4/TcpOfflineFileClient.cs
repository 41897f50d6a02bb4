using System.Net;
using IMLibrary4.Net;

namespace IMLibrary4
{
    /// <summary>
    /// Offline file transfer: Start() uploads the file to the file server (IsSend), where the
    /// receiver fetches it later, or downloads it to TFileInfo.fullName. The transfer itself is a
    /// TcpImageFileClient's; its events are passed on as this client's.
    /// </summary>
    public class TcpOfflineFileClient : FileTransmitBase
    {
        public string from;
        public string to;

        private TcpImageFileClient client;
        private bool isCancel;

        public event fileTransmitEventHandler OfflineFile;

        public TcpOfflineFileClient(IPEndPoint serverEP, string fullFileName)
            : base(serverEP, fullFileName)
        {
        }

        public TcpOfflineFileClient(IPEndPoint serverEP, TFileInfo tFileInfo)
            : base(serverEP, tFileInfo)
        {
        }

        public void Start()
        {
            isCancel = false;
            client = this.IsSend ? new TcpImageFileClient(this.ServerEP, this.TFileInfo.fullName) : new TcpImageFileClient(this.ServerEP, this.TFileInfo);
            client.fileTransmitConnected += delegate(object sender, fileTransmitEvnetArgs e)
            {
                if (!isCancel) OnFileTransmitConnected();
            };
            client.fileTransmitting += delegate(object sender, fileTransmitEvnetArgs e)
            {
                this.TFileInfo.CurrLength = e.fileInfo.CurrLength;
                if (!isCancel) OnFileTransmitting();
            };
            client.fileTransmitted += delegate(object sender, fileTransmitEvnetArgs e)
            {
                if (!isCancel) OnFileTransmitted();
            };
        }

        public void CancelTransmit()
        {
            isCancel = true;
            if (client != null && client.tcpClient.TcpStream != null)
                client.tcpClient.TcpStream.Close();
        }

        public void OnOfflineFile()
        {
            Raise(OfflineFile);
        }
    }
}

using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IMLibrary4.Net.TCP
{
    public class TcpSessionEventArgs : EventArgs
    {
        /// <summary>
        /// One line received.
        /// </summary>
        public string Data;
    }

    /// <summary>
    /// Line-based TCP client: Connect works on a thread of its own, which raises Connected, then
    /// PacketReceived for each line received, then Disonnected. A refused connection raises nothing.
    /// </summary>
    public class TCPClient
    {
        public event EventHandler<TcpSessionEventArgs> PacketReceived;
        public event EventHandler Connected;
        public event EventHandler Disonnected;

        /// <summary>
        /// Writes lines to the server; closing it closes the connection.
        /// </summary>
        public StreamWriter TcpStream;
        public bool IsConnected;

        public void Connect(string host, int port)
        {
            new Thread(delegate() { Run(host, port); }) { IsBackground = true }.Start();
        }

        private void Run(string host, int port)
        {
            TcpClient client = new TcpClient { NoDelay = true };
            try
            {
                client.Connect(host, port);
            }
            catch (SocketException)
            {
                client.Close();
                return;
            }
            UTF8Encoding encoding = new UTF8Encoding(false);
            TcpStream = new StreamWriter(client.GetStream(), encoding) { AutoFlush = true };
            StreamReader reader = new StreamReader(client.GetStream(), encoding);
            IsConnected = true;
            try
            {
                if (Connected != null)
                    Connected(this, EventArgs.Empty);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (PacketReceived != null)
                        PacketReceived(this, new TcpSessionEventArgs { Data = line });
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            IsConnected = false;
            client.Close();
            if (Disonnected != null)
                Disonnected(this, EventArgs.Empty);
        }
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IMLibrary4.Net
{
    /// <summary>
    /// How the two ends of a P2P transfer reached each other; Other: not connected.
    /// </summary>
    public enum ConnectedType
    {
        Offer,
        Answer,
        Relay,
        Other
    }

    /// <summary>
    /// UDP link between the two ends of a transfer. Both register at the meeting point (ServerEP)
    /// under SessionKey; it tells each end its own address as it sees it and, once both are there,
    /// which end offers and the other end's addresses. The offering end says HELLO to them until the
    /// other answers ACK; if no direct link is made within RelayTimeout, both send through the
    /// meeting point, which forwards each datagram to the other end. Control datagrams are text
    /// beginning "P2P ".
    /// </summary>
    public class UDPP2PTransmit : IDisposable
    {
        public delegate void RecDataEventHandler(object sender, byte[] data);
        public delegate void TransmitEventHandler(object sender, ConnectedType connectedType);
        public delegate void GetIPEndPointEventHandler(object sender, IPEndPoint local, IPEndPoint remote);

        public event RecDataEventHandler ReceiveData;
        public event TransmitEventHandler TransmitConnected;
        public event GetIPEndPointEventHandler GetIPEndPoint;

        public IPEndPoint ServerEP;
        public ConnectedType connectedType = ConnectedType.Other;
        protected string SessionKey;

        private const int RelayTimeout = 3000;
        private UdpClient udp;
        private System.Threading.Timer timer;
        private IPEndPoint localEP;
        private IPEndPoint remoteEP;
        private IPEndPoint peerEP;
        private IPEndPoint[] peerAddresses;
        private bool isOffer;
        private DateTime peerTime;
        private bool closed;

        /// <summary>
        /// Payload size of one packet: larger on a direct link than through the relay.
        /// </summary>
        public int MTU
        {
            get { return connectedType == ConnectedType.Relay ? 1024 : 4096; }
        }

        public void StartNetConnection()
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            udp.Client.ReceiveBufferSize = 1 << 20;
            using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Sends nothing: finds the local address that reaches the meeting point.
                probe.Connect(ServerEP);
                localEP = new IPEndPoint(((IPEndPoint)probe.LocalEndPoint).Address, ((IPEndPoint)udp.Client.LocalEndPoint).Port);
            }
            new Thread(ReceiveLoop) { IsBackground = true }.Start();
            timer = new System.Threading.Timer(Tick, null, 0, 200);
        }

        private void Tick(object state)
        {
            if (peerAddresses == null)
                SendControl("REG " + SessionKey + " " + localEP.Address + " " + localEP.Port, ServerEP);
            else if (DateTime.Now - peerTime > TimeSpan.FromMilliseconds(RelayTimeout))
                SetConnected(ServerEP, ConnectedType.Relay);
            else if (isOffer)
                foreach (IPEndPoint ep in peerAddresses)
                    SendControl("HELLO", ep);
        }

        private void SetConnected(IPEndPoint ep, ConnectedType type)
        {
            lock (this)
            {
                if (connectedType != ConnectedType.Other)
                    return;
                peerEP = ep;
                connectedType = type;
                timer.Dispose();
            }
            // Raised off the receiving thread, so that its handlers may wait while data comes in.
            ThreadPool.QueueUserWorkItem(delegate
            {
                if (TransmitConnected != null)
                    TransmitConnected(this, type);
            });
        }

        private void ReceiveLoop()
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (!closed)
            {
                byte[] data;
                try
                {
                    data = udp.Receive(ref from);
                }
                catch (Exception)
                {
                    continue;
                }
                string text = Encoding.ASCII.GetString(data, 0, Math.Min(4, data.Length));
                if (text == "P2P ")
                    OnControl(Encoding.ASCII.GetString(data).Split(' '), from);
                else if (ReceiveData != null)
                    ReceiveData(this, data);
            }
        }

        private void OnControl(string[] words, IPEndPoint from)
        {
            switch (words[1])
            {
                case "YOU":
                    if (remoteEP == null)
                    {
                        remoteEP = new IPEndPoint(IPAddress.Parse(words[2]), int.Parse(words[3]));
                        if (GetIPEndPoint != null)
                            GetIPEndPoint(this, localEP, remoteEP);
                    }
                    break;
                case "PEER":
                    if (peerAddresses == null)
                    {
                        IPEndPoint[] addresses = new IPEndPoint[(words.Length - 3) / 2];
                        for (int i = 0; i < addresses.Length; i++)
                            addresses[i] = new IPEndPoint(IPAddress.Parse(words[3 + 2 * i]), int.Parse(words[4 + 2 * i]));
                        isOffer = words[2] == "OFFER";
                        peerTime = DateTime.Now;
                        peerAddresses = addresses;
                    }
                    break;
                case "HELLO":
                    SendControl("ACK", from);
                    SetConnected(from, ConnectedType.Answer);
                    break;
                case "ACK":
                    SetConnected(from, ConnectedType.Offer);
                    break;
            }
        }

        private void SendControl(string text, IPEndPoint ep)
        {
            byte[] data = Encoding.ASCII.GetBytes("P2P " + text);
            Send(data, ep);
        }

        private void Send(byte[] data, IPEndPoint ep)
        {
            try
            {
                udp.Send(data, data.Length, ep);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// Sends one datagram to the other end (through the meeting point when relayed).
        /// </summary>
        public void SendData(byte[] data)
        {
            if (peerEP != null)
                Send(data, peerEP);
        }

        public void CloseSock()
        {
            lock (this)
            {
                if (udp == null || closed)
                    return;
                closed = true;
                timer.Dispose();
            }
            SendControl("BYE", ServerEP);
            udp.Close();
        }

        public void Dispose()
        {
            CloseSock();
        }
    }
}

// Stand-in for the servers the transfer clients talk to, which are not part of this code, on one
// port of 127.0.0.1: the image/offline file server over TCP (files kept by MD5 in a folder) and
// the P2P meeting and relay point over UDP.
// Usage: FileServer <folder> <port> [--relay-only]   (--relay-only withholds the ends' addresses)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IMLibrary4.Net;
using IMLibrary4.Protocol;

namespace Stubs
{
    public class FileServer
    {
        private const int ChunkSize = 10240;
        private readonly string folder;
        private readonly bool relayOnly;
        private TcpListener listener;
        private UdpClient udp;
        private readonly Dictionary<string, List<IPEndPoint>> sessions = new Dictionary<string, List<IPEndPoint>>();
        private readonly Dictionary<IPEndPoint, string> localAddresses = new Dictionary<IPEndPoint, string>();
        private readonly Dictionary<IPEndPoint, DateTime> lastHeard = new Dictionary<IPEndPoint, DateTime>();
        public int Port;

        public FileServer(string folder, bool relayOnly)
        {
            this.folder = folder;
            this.relayOnly = relayOnly;
        }

        public static void Main(string[] args)
        {
            FileServer server = new FileServer(args[0], args.Length > 2 && args[2] == "--relay-only");
            server.Start(int.Parse(args[1]));
            Console.WriteLine("File server on 127.0.0.1:" + server.Port + ", files in " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on TCP and UDP port (0: a free one, then in Port).
        /// </summary>
        public void Start(int port)
        {
            Directory.CreateDirectory(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            new Thread(UdpLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            udp.Close();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    new Thread(delegate() { Serve(client); }) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            UTF8Encoding encoding = new UTF8Encoding(false);
            StreamReader reader = new StreamReader(client.GetStream(), encoding);
            StreamWriter writer = new StreamWriter(client.GetStream(), encoding) { AutoFlush = true };
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    ImageFileMsg msg = Factory.CreateInstanceObject(line) as ImageFileMsg;
                    if (msg == null || string.IsNullOrEmpty(msg.MD5) || msg.MD5.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                        continue;
                    lock (this)
                        Answer(msg, Path.Combine(folder, msg.MD5), writer);
                }
            }
            catch (IOException)
            {
            }
            client.Close();
        }

        private void Answer(ImageFileMsg msg, string path, StreamWriter writer)
        {
            long held = File.Exists(path) ? new FileInfo(path).Length : 0;
            if (msg.type == type.RequestImageFile)
            {
                Reply(writer, type.ResponseImageFile, msg.MD5, held, null);
            }
            else if (msg.type == type.ResponseImageFile && msg.fileBlock != null)
            {
                if (msg.LastLength - msg.fileBlock.Length == held)
                {
                    using (FileStream fs = new FileStream(path, FileMode.Append))
                        fs.Write(msg.fileBlock, 0, msg.fileBlock.Length);
                    held = msg.LastLength;
                }
                Reply(writer, type.ResponseImageFile, msg.MD5, held, null);
            }
            else if (msg.type == type.RequestImageFileInfoAgain && msg.LastLength < held)
            {
                byte[] chunk = new byte[Math.Min(ChunkSize, held - msg.LastLength)];
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    fs.Seek(msg.LastLength, SeekOrigin.Begin);
                    fs.Read(chunk, 0, chunk.Length);
                }
                long end = msg.LastLength + chunk.Length;
                Reply(writer, type.RequestImageFileInfoAgain, msg.MD5, end, chunk);
                if (end == held)
                    Reply(writer, type.ResponseFinishFile, msg.MD5, end, null);
            }
        }

        private static void Reply(StreamWriter writer, type t, string md5, long lastLength, byte[] block)
        {
            ImageFileMsg reply = new ImageFileMsg { type = t, MD5 = md5, LastLength = lastLength, fileBlock = block };
            writer.WriteLine(XMLFactory.CreateXMLMsg(reply));
        }

        // Meeting point: "P2P REG key localIP localPort" registers an end under key; each gets
        // "P2P YOU ip port" (its address as seen here) and, once both ends are there,
        // "P2P PEER OFFER|ANSWER [ip port localIP localPort]" of the other. "P2P BYE" leaves.
        // Any other datagram from a registered end is relayed to the other end.
        private void UdpLoop()
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try
                {
                    data = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                IPEndPoint other = null;
                List<IPEndPoint> ends = null;
                foreach (List<IPEndPoint> session in sessions.Values)
                    if (session.Contains(from))
                    {
                        ends = session;
                        if (session.Count == 2)
                            other = session[1 - session.IndexOf(from)];
                    }
                if (Encoding.ASCII.GetString(data, 0, Math.Min(4, data.Length)) != "P2P ")
                {
                    if (other != null)
                        udp.Send(data, data.Length, other);
                    continue;
                }
                string[] words = Encoding.ASCII.GetString(data).Split(' ');
                if (words[1] == "BYE" && ends != null)
                {
                    ends.Remove(from);
                }
                else if (words[1] == "REG" && words.Length == 5)
                {
                    Send("YOU " + from.Address + " " + from.Port, from);
                    localAddresses[from] = words[3] + " " + words[4];
                    lastHeard[from] = DateTime.Now;
                    if (ends == null)
                    {
                        if (!sessions.TryGetValue(words[2], out ends))
                            sessions[words[2]] = ends = new List<IPEndPoint>();
                        // An end waiting alone registers again and again: one that went quiet is gone.
                        if (ends.Count == 2 || (ends.Count == 1 && DateTime.Now - lastHeard[ends[0]] > TimeSpan.FromSeconds(1)))
                            ends.RemoveAt(0);
                        ends.Add(from);
                    }
                    if (ends.Count == 2)
                    {
                        // The end that came second reaches out.
                        Send("PEER ANSWER" + Addresses(ends[1]), ends[0]);
                        Send("PEER OFFER" + Addresses(ends[0]), ends[1]);
                    }
                }
            }
        }

        private string Addresses(IPEndPoint end)
        {
            return relayOnly ? "" : " " + end.Address + " " + end.Port + " " + localAddresses[end];
        }

        private void Send(string text, IPEndPoint to)
        {
            byte[] data = Encoding.ASCII.GetBytes("P2P " + text);
            udp.Send(data, data.Length, to);
        }
    }
}

using System.IO;
using System.Net;
using System.Windows.Forms;
using IMLibrary4.Net;
using Xunit;

namespace IMLibrary4.Tests
{
    public class P2PTransferTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FileGoesEndToEnd(bool relayOnly)
        {
            string dir = Helpers.TempDir();
            IPEndPoint ep = Helpers.StartServer(Path.Combine(dir, "store"), relayOnly);
            string path = Helpers.RandomFile(dir, "b.bin", 600000);
            p2pFileClient sender = new p2pFileClient(ep, path);
            p2pFileClient receiver = new p2pFileClient(ep, TcpTransferTests.InfoOf(sender, Path.Combine(dir, "copy.bin")));
            bool sent = false, received = false, connected = false, moving = false;
            sender.fileTransmitted += (s, e) => sent = true;
            receiver.fileTransmitted += (s, e) => received = true;
            receiver.fileTransmitConnected += (s, e) => connected = true;
            receiver.fileTransmitting += (s, e) => moving = true;
            sender.Start(true);
            receiver.Start(false);
            Helpers.WaitFor(() => sent && received, 60);
            Assert.True(connected && moving);
            Assert.Equal(relayOnly ? ConnectedType.Relay : ConnectedType.Answer, sender.connectedType);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(dir, "copy.bin")));
        }
    }
}

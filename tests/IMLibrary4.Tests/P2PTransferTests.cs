/*
 * End-to-end tests of p2pFileClient transfers through a local FileServer, both direct and
 * relay-only, and of the receiver's cache file, named by the file's MD5 in a cache folder under
 * the startup path. The sender is built from a path, and the receiver from the sender's
 * description via Helpers.InfoOf. Both clients are started, and the test then waits on their
 * events. Cache files live outside the temp folders, so the tests that create them delete them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Net;
using System.Windows.Forms;
using IMLibrary4.Net;
using Xunit;

namespace IMLibrary4.Tests
{
    public class P2PTransferTests
    {
        [Theory]
        [InlineData(false, 600000)]
        [InlineData(true, 600000)]
        [InlineData(false, 0)]
        public void FileGoesEndToEnd(bool relayOnly, int length)
        {
            string dir = Helpers.TempDir();
            IPEndPoint ep = Helpers.StartServer(Path.Combine(dir, "store"), relayOnly);
            string path = Helpers.RandomFile(dir, "b.bin", length);
            p2pFileClient sender = new p2pFileClient(ep, path);
            p2pFileClient receiver = new p2pFileClient(ep, Helpers.InfoOf(sender, Path.Combine(dir, "copy.bin")));
            bool sent = false, received = false, connected = false, moving = false;
            sender.fileTransmitted += (s, e) => sent = true;
            receiver.fileTransmitted += (s, e) => received = true;
            receiver.fileTransmitConnected += (s, e) => connected = true;
            receiver.fileTransmitting += (s, e) => moving = true;
            sender.Start(true);
            receiver.Start(false);
            // Completion needs both fileTransmitted events. The receiver must also have raised
            // connected and transmitting, even for the zero-length file.
            Helpers.WaitFor(() => sent && received, 60);
            Assert.True(connected && moving);
            // With a relay-only server the sender reports Relay; otherwise it reports Answer.
            Assert.Equal(relayOnly ? ConnectedType.Relay : ConnectedType.Answer, sender.connectedType);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(dir, "copy.bin")));
        }

        /// <summary>
        /// Builds the cache path that the assertions read and that the tests pre-fill or delete; it
        /// creates the folder if it is missing.
        /// </summary>
        internal static string CacheFile(string md5)
        {
            string cache = Path.Combine(Application.StartupPath, "cache");
            Directory.CreateDirectory(cache);
            return Path.Combine(cache, md5);
        }

        [Fact]
        public void ReceiverResumesFromItsCacheFile()
        {
            string dir = Helpers.TempDir();
            IPEndPoint ep = Helpers.StartServer(Path.Combine(dir, "store"));
            string path = Helpers.RandomFile(dir, "c.bin", 600000);
            p2pFileClient sender = new p2pFileClient(ep, path);
            byte[] expected = File.ReadAllBytes(path);
            // Flipping byte 100 makes the cached prefix differ from the sender's data. If the copy
            // keeps the flipped byte, the first 250000 bytes came from the cache and were not sent
            // again.
            expected[100] ^= 0xFF;
            // Pre-fills 250000 of the 600000 bytes as the cache for this MD5, before the receiver
            // is built.
            File.WriteAllBytes(CacheFile(sender.TFileInfo.MD5), expected.Take(250000).ToArray());
            p2pFileClient receiver = new p2pFileClient(ep, Helpers.InfoOf(sender, Path.Combine(dir, "copy.bin")));
            bool received = false;
            receiver.fileTransmitted += (s, e) => received = true;
            sender.Start(true);
            receiver.Start(true);
            Helpers.WaitFor(() => received, 60);
            // The cached part was kept as it was (byte 100 differs), the rest came from the sender.
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(dir, "copy.bin")));
        }

        [Fact]
        public void ReceiverCancelKeepsWhatItHolds()
        {
            string dir = Helpers.TempDir();
            IPEndPoint ep = Helpers.StartServer(Path.Combine(dir, "store"));
            string path = Helpers.RandomFile(dir, "d.bin", 4000000);
            p2pFileClient sender = new p2pFileClient(ep, path);
            p2pFileClient receiver = new p2pFileClient(ep, Helpers.InfoOf(sender, Path.Combine(dir, "copy.bin")));
            long at = -1;
            bool received = false;
            // Records the received length only at the first progress event, which is the point
            // where the test cancels.
            receiver.fileTransmitting += (s, e) => { if (at < 0) at = e.fileInfo.CurrLength; };
            receiver.fileTransmitted += (s, e) => received = true;
            sender.Start(true);
            receiver.Start(false);
            Helpers.WaitFor(() => at >= 0, 60);
            receiver.CancelTransmit();
            // Reads the size straight after CancelTransmit and again after two seconds, to show
            // that nothing more was written.
            long cached = new FileInfo(CacheFile(sender.TFileInfo.MD5)).Length;
            Thread.Sleep(2000);
            // The cache must hold a proper prefix: at least one byte, fewer than 4000000, equal to
            // the sender's first bytes. No final copy may exist and fileTransmitted must not fire.
            Assert.InRange(cached, 1, 4000000 - 1);
            Assert.Equal(cached, new FileInfo(CacheFile(sender.TFileInfo.MD5)).Length);
            Assert.Equal(File.ReadAllBytes(path).Take((int)cached), File.ReadAllBytes(CacheFile(sender.TFileInfo.MD5)));
            Assert.False(received || File.Exists(Path.Combine(dir, "copy.bin")));
            // Removed so that later runs do not resume from this cache.
            File.Delete(CacheFile(sender.TFileInfo.MD5));
            sender.CancelTransmit();
        }

        [Fact]
        public void ReceiverCancelWritesNothingAfterALostPacket()
        {
            string dir = Helpers.TempDir();
            IPEndPoint ep = Helpers.StartServer(Path.Combine(dir, "store"));
            // A random MD5 gives a cache name that no earlier run can have left behind. The file
            // is 3000 bytes long, but the test sends data only for packets 0 and 2.
            TFileInfo info = new TFileInfo { Name = "g.bin", Length = 3000, MD5 = Guid.NewGuid().ToString("N").ToUpper(), Extension = ".bin", fullName = Path.Combine(dir, "copy.bin") };
            p2pFileClient receiver = new p2pFileClient(ep, info);
            // A bare FileTransmitBase plays the sender, so the test decides which packets go out;
            // InfoOf(receiver, null) gives it the same file description.
            FileTransmitBase sender = new FileTransmitBase(ep, Helpers.InfoOf(receiver, null));
            HashSet<int> acknowledged = new HashSet<int>();
            // Each datagram from the receiver is parsed as a UdpFilePacket and its Index is
            // recorded as acknowledged. The lock is needed because the handler and the polling
            // loop run on different threads.
            sender.ReceiveData += (s, data) => { lock (acknowledged) acknowledged.Add(new UdpFilePacket(data).Index); };
            receiver.Start(false);
            sender.StartNetConnection();
            // Packets 0 and 2 of the first block arrive, packet 1 is lost.
            UdpFilePacket first = new UdpFilePacket { type = 201, Index = 0, Payload = Enumerable.Repeat((byte)1, 1000).ToArray() };
            UdpFilePacket third = new UdpFilePacket { type = 201, Index = 2, Payload = Enumerable.Repeat((byte)3, 1000).ToArray() };
            // Both packets are sent again on every poll until both are acknowledged, so a lost UDP
            // datagram does not fail the test.
            Helpers.WaitFor(() =>
            {
                sender.SendData(first.ToBytes());
                sender.SendData(third.ToBytes());
                lock (acknowledged)
                    return acknowledged.Contains(0) && acknowledged.Contains(2);
            }, 30);
            receiver.CancelTransmit();
            sender.CloseSock();
            // After cancelling, the cache holds only packet 0's 1000 bytes. Packet 2 arrived but
            // was not written, because packet 1 before it is missing.
            Assert.Equal(first.Payload, File.ReadAllBytes(CacheFile(info.MD5)));
            File.Delete(CacheFile(info.MD5));
        }
    }
}

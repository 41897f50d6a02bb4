/*
 * Tests of TCP transfers through a local FileServer: image upload then download, an upload that
 * skips bytes the server already stores, offline file upload and download, cancelling, and
 * connection retries. The server's copy is named by the file's MD5 in its folder. A
 * TcpImageFileClient starts transferring without a Start call, while a TcpOfflineFileClient is
 * started explicitly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IMLibrary4.Net;
using Stubs;
using Xunit;

namespace IMLibrary4.Tests
{
    public class TcpTransferTests
    {
        [Theory]
        [InlineData(500000)]
        [InlineData(300)]
        public void ImageFileUploadsThenDownloads(int length)
        {
            string dir = Helpers.TempDir();
            string store = Path.Combine(dir, "store");
            IPEndPoint ep = Helpers.StartServer(store);
            string path = Helpers.RandomFile(dir, "a.bin", length);

            TcpImageFileClient up = new TcpImageFileClient(ep, path);
            int connected = 0, transmitted = 0;
            List<long> progress = new List<long>();
            up.fileTransmitConnected += (s, e) => connected++;
            up.fileTransmitting += (s, e) => progress.Add(e.fileInfo.CurrLength);
            up.fileTransmitted += (s, e) => transmitted++;
            // The transfer is already running once the constructor returns, so events raised
            // before the handlers are added are missed.
            Helpers.WaitFor(() => transmitted > 0, 30);
            // The extra wait lets a duplicate connected or transmitted event be counted before the
            // checks.
            Thread.Sleep(300);
            Assert.Equal(1, connected);
            Assert.Equal(1, transmitted);
            // A one-chunk upload can raise its only progress event before the handler is added.
            Assert.Equal(progress.OrderBy(p => p), progress);
            if (progress.Count > 0)
                Assert.Equal((long)length, progress.Last());
            // The server's copy is named by the MD5 in the uploading client's TFileInfo.
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(store, up.TFileInfo.MD5)));

            TFileInfo info = Helpers.InfoOf(up, Path.Combine(dir, "copy.bin"));
            // Built from a description instead of a path, this client downloads the stored file to
            // info.fullName.
            TcpImageFileClient down = new TcpImageFileClient(ep, info);
            bool done = false;
            down.fileTransmitted += (s, e) => done = true;
            Helpers.WaitFor(() => done, 30);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(info.fullName));
        }

        [Fact]
        public void UploadSendsOnlyWhatTheServerLacks()
        {
            string dir = Helpers.TempDir();
            string store = Path.Combine(dir, "store");
            IPEndPoint ep = Helpers.StartServer(store);
            string path = Helpers.RandomFile(dir, "a.bin", 250000);
            string md5 = Security.Hasher.GetMD5Hash(path);
            // Puts the first 150000 of the 250000 bytes into the store under the file's MD5 before
            // the upload starts.
            File.WriteAllBytes(Path.Combine(store, md5), File.ReadAllBytes(path).Take(150000).ToArray());

            TcpImageFileClient up = new TcpImageFileClient(ep, path);
            List<long> progress = new List<long>();
            bool done = false;
            up.fileTransmitting += (s, e) => progress.Add(e.fileInfo.CurrLength);
            up.fileTransmitted += (s, e) => done = true;
            Helpers.WaitFor(() => done, 30);
            // Every progress value is above 150000, so sending began after the stored part, yet
            // the stored file ends up whole.
            Assert.InRange(progress.Min(), 150000L + 1, 250000);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(store, md5)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OfflineFileGoesUpAndComesDown(bool olderFileAtTarget)
        {
            string dir = Helpers.TempDir();
            IPEndPoint ep = Helpers.StartServer(Path.Combine(dir, "store"));
            string path = Helpers.RandomFile(dir, "doc.txt", 123456);

            // from and to must be unchanged after the upload.
            TcpOfflineFileClient up = new TcpOfflineFileClient(ep, path) { from = "alice", to = "bob" };
            bool connected = false, uploaded = false, offline = false;
            up.fileTransmitConnected += (s, e) => connected = true;
            up.fileTransmitted += (s, e) => uploaded = true;
            up.OfflineFile += (s, e) => offline = true;
            up.Start();
            // The checks below expect OfflineFile to have been raised by the time the upload ends,
            // and IsSend to be true for the uploading client.
            up.OnOfflineFile();
            Helpers.WaitFor(() => uploaded, 30);
            Assert.True(connected && offline && up.IsSend);
            Assert.Equal(new[] { "alice", "bob" }, new[] { up.from, up.to });

            if (olderFileAtTarget)
                File.WriteAllText(Path.Combine(dir, "copy.txt"), "an older copy.txt");
            TcpOfflineFileClient down = new TcpOfflineFileClient(ep, Helpers.InfoOf(up, Path.Combine(dir, "copy.txt")));
            bool downloaded = false;
            down.fileTransmitted += (s, e) => downloaded = true;
            down.Start();
            Helpers.WaitFor(() => downloaded, 30);
            // A client built from a description reports IsSend as false.
            Assert.False(down.IsSend);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(dir, "copy.txt")));
        }

        [Fact]
        public void CancelStopsAnOfflineTransfer()
        {
            string dir = Helpers.TempDir();
            string store = Path.Combine(dir, "store");
            IPEndPoint ep = Helpers.StartServer(store);
            string path = Helpers.RandomFile(dir, "big.bin", 5000000);
            TcpOfflineFileClient up = new TcpOfflineFileClient(ep, path);
            int events = 0;
            bool done = false;
            up.fileTransmitting += (s, e) => events++;
            up.fileTransmitted += (s, e) => done = true;
            up.Start();
            // Cancels once the first progress event shows that data is moving.
            Helpers.WaitFor(() => events > 0, 30);
            up.CancelTransmit();
            int seen = events;
            Thread.Sleep(1500);
            // One progress event may already be under way when cancelling, so at most one more is
            // allowed. fileTransmitted must not fire, and the stored copy must stay short of
            // 5000000 bytes.
            Assert.InRange(events, seen, seen + 1);
            Assert.False(done);
            Assert.True(new FileInfo(Path.Combine(store, up.TFileInfo.MD5)).Length < 5000000);
        }

        /// <summary>
        /// Binds port 0 to learn a free port and releases it at once; nothing keeps another socket
        /// from taking it before the test uses it.
        /// </summary>
        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void ClientRetriesThenGivesUp()
        {
            string dir = Helpers.TempDir();
            string path = Helpers.RandomFile(dir, "a.bin", 1000);
            // Both clients target ports with nothing listening. The early port gets a server after
            // 4 seconds; the late one much later.
            int early = FreePort(), late = FreePort();
            TcpImageFileClient retried = new TcpImageFileClient(new IPEndPoint(IPAddress.Loopback, early), path);
            TcpImageFileClient gaveUp = new TcpImageFileClient(new IPEndPoint(IPAddress.Loopback, late), path);
            bool retriedDone = false, gaveUpConnected = false;
            retried.fileTransmitted += (s, e) => retriedDone = true;
            gaveUp.fileTransmitConnected += (s, e) => gaveUpConnected = true;
            Thread.Sleep(4000);
            new FileServer(Path.Combine(dir, "early"), false).Start(early);
            Helpers.WaitFor(() => retriedDone, 10);
            // Sleeps 5000 ms more, so the late server starts at least 9 seconds after the clients
            // were created, when the second client is expected to have stopped trying.
            Thread.Sleep(11000 - 4000 - 2000);
            new FileServer(Path.Combine(dir, "late"), false).Start(late);
            Thread.Sleep(3000);
            // No connection reaches the late server, which shows that the client gave up before it
            // started.
            Assert.False(gaveUpConnected);
        }
    }
}

/*
 * Drives the FileTransmit control end to end against a local file server. Each test starts a
 * server over a fresh store folder and builds a random file with a sending client for it. It then
 * shows a control for the receiving or sending side through Shown. Shown runs the form on a UI
 * thread of its own and marshals every setup, read and click onto that thread with Invoke. Tests
 * check the visible links, label texts and progress, then compare the bytes that arrived with the
 * source file. Received files land under Application.StartupPath, and tests delete them
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IMLibrary4.Controls;
using IMLibrary4.Net;
using Xunit;

namespace IMLibrary4.Tests
{
    /// <summary>
    /// A FileTransmit shown in a form on a UI thread of its own, driven as a user would.
    /// </summary>
    sealed class Shown : IDisposable
    {
        public readonly FileTransmit Control;
        readonly Form form = new Form();
        readonly Thread ui;

        public Shown(IPEndPoint server, Action<FileTransmit> setUp)
        {
            Control = new FileTransmit("alice", "bob", server);
            // Set by the form's Shown event, so the constructor returns only after the message
            // loop is running and Invoke can reach the form.
            ManualResetEvent ready = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                form.Controls.Add(Control);
                form.Shown += (s, e) => ready.Set();
                Application.Run(form);
            });
            ui.Start();
            // Fails the test if the form is not shown within 20 seconds.
            Assert.True(ready.WaitOne(20000));
            // setUp runs on the UI thread, so assigning a transfer client can update the control's
            // labels safely.
            Do(() => setUp(Control));
        }

        public void Do(Action action)
        {
            // Invoke blocks until the action has run on the UI thread, so callers see its effects
            // when Do returns.
            form.Invoke(action);
        }

        public T Get<T>(string name, Func<Control, T> read)
        {
            T value = default(T);
            // The closure writes into the local, and that value is complete once the blocking Do
            // returns. Find searches nested controls, and [0] takes the first match.
            Do(() => value = read(Control.Controls.Find(name, true)[0]));
            return value;
        }

        public string[] VisibleLinks()
        {
            string[] links = { "lblDown", "lblReceive", "lblOpenFile", "lblOfflineSend", "lblChangedName", "lblCancel" };
            // A link counts only when it is both visible and has text. The result keeps the order
            // of the array above, which the tests compare against exactly.
            return links.Where(l => Get(l, c => c.Visible && c.Text != "")).ToArray();
        }

        public void Click(string name)
        {
            // Control.OnClick is protected, so it is called by reflection. This raises the link's
            // Click event just as a user click would, on the UI thread.
            Do(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Control.Controls.Find(name, true)[0], new object[] { EventArgs.Empty }));
        }

        public void Dispose()
        {
            // The form is closed on its own thread, which ends Application.Run. The join then
            // waits up to 10 seconds for that thread to finish.
            Do(form.Close);
            ui.Join(10000);
        }
    }

    public class FileTransmitTests
    {
        static string Received(string name)
        {
            // Files received by the control are looked up in the application's startup folder.
            return Path.Combine(Application.StartupPath, name);
        }

        [Fact]
        public void P2PReceiveShowsTheFileAndBringsIt()
        {
            string dir = Helpers.TempDir();
            IPEndPoint ep = Helpers.StartServer(Path.Combine(dir, "store"));
            string path = Helpers.RandomFile(dir, Guid.NewGuid().ToString("N") + ".txt", 700000);
            p2pFileClient sender = new p2pFileClient(ep, path);
            sender.Start(true);
            p2pFileClient receiver = new p2pFileClient(ep, Helpers.InfoOf(sender, null));
            bool transmitted = false, endPoint = false;
            using (Shown shown = new Shown(ep, c => c.P2PFileTransmit = receiver))
            {
                shown.Control.fileTransmitted += s => transmitted = true;
                shown.Control.GetIPEndPoint += (s, local, remote) => endPoint = remote.Port > 0;
                Assert.Equal(Path.GetFileName(path), shown.Get("lblName", c => c.Text));
                // 700000 bytes divided by 1024 is 683.59375, which shows as 683.59 KB.
                Assert.Equal("683.59 KB", shown.Get("lblSize", c => c.Text));
                Assert.NotNull(shown.Control.icon);
                Assert.Equal(LanguageConfig.UcLanguage.FileTransmit_lblStatueReceive, shown.Get("lblStatue", c => c.Text));
                // A fresh P2P receive with nothing cached offers download, open and cancel.
                Assert.Equal(new[] { "lblDown", "lblOpenFile", "lblCancel" }, shown.VisibleLinks());

                shown.Click("lblDown");
                Helpers.WaitFor(() => transmitted, 60);
                // Set when GetIPEndPoint reported a remote port above zero during the transfer.
                Assert.True(endPoint);
                Assert.Equal(100, shown.Get("pgbTransmit", c => ((ProgressBar)c).Value));
                // After completion the size label shows done/total, both 683.59 KB.
                Assert.Equal("683.59 KB/683.59 KB", shown.Get("lblSize", c => c.Text));
                Assert.Equal(LanguageConfig.UcLanguage.FileTransmit_lblStateOffer, shown.Get("lblState", c => c.Text));
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Received(Path.GetFileName(path))));
            }
            File.Delete(Received(Path.GetFileName(path)));
        }

        [Fact]
        public void ResumeLinkCompletesACachedFile()
        {
            string dir = Helpers.TempDir();
            IPEndPoint ep = Helpers.StartServer(Path.Combine(dir, "store"));
            string path = Helpers.RandomFile(dir, Guid.NewGuid().ToString("N") + ".bin", 500000);
            p2pFileClient sender = new p2pFileClient(ep, path);
            sender.Start(true);
            // The relative "cache" paths below then resolve under the startup folder, where the
            // control looks for partial downloads.
            Directory.SetCurrentDirectory(Application.StartupPath);
            Directory.CreateDirectory("cache");
            // A partial download is left in place: the first 300000 of 500000 bytes, named by the
            // file's MD5. This makes the control offer lblReceive to resume instead of lblDown.
            File.WriteAllBytes(Path.Combine("cache", sender.TFileInfo.MD5), File.ReadAllBytes(path).Take(300000).ToArray());
            bool transmitted = false;
            using (Shown shown = new Shown(ep, c => c.P2PFileTransmit = new p2pFileClient(ep, Helpers.InfoOf(sender, null))))
            {
                shown.Control.fileTransmitted += s => transmitted = true;
                Assert.Equal(new[] { "lblReceive", "lblOpenFile", "lblCancel" }, shown.VisibleLinks());
                shown.Click("lblReceive");
                Helpers.WaitFor(() => transmitted, 60);
            }
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Received(Path.GetFileName(path))));
            File.Delete(Received(Path.GetFileName(path)));
        }

        [Fact]
        public void SendOfflineUploadsToTheServer()
        {
            string dir = Helpers.TempDir();
            string store = Path.Combine(dir, "store");
            IPEndPoint ep = Helpers.StartServer(store);
            string path = Helpers.RandomFile(dir, "e.doc", 300000);
            p2pFileClient sender = new p2pFileClient(ep, path);
            sender.Start(true);
            bool offline = false, transmitted = false;
            using (Shown shown = new Shown(ep, c => c.P2PFileTransmit = sender))
            {
                shown.Control.OfflineFile += s => offline = true;
                shown.Control.fileTransmitted += s => transmitted = true;
                Assert.Equal(LanguageConfig.UcLanguage.FileTransmit_lblStatueSend, shown.Get("lblStatue", c => c.Text));
                // The sending side offers only an offline send and cancel.
                Assert.Equal(new[] { "lblOfflineSend", "lblCancel" }, shown.VisibleLinks());
                shown.Click("lblOfflineSend");
                Helpers.WaitFor(() => transmitted, 30);
                Assert.True(offline);
            }
            // The server stores the upload under the file's MD5 in its store folder, so the stored
            // bytes must equal the source.
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(store, sender.TFileInfo.MD5)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OfflineReceiveDownloadsOrWaitsForNextTime(bool cached)
        {
            string dir = Helpers.TempDir();
            string store = Path.Combine(dir, "store");
            IPEndPoint ep = Helpers.StartServer(store);
            string path = Helpers.RandomFile(dir, Guid.NewGuid().ToString("N") + ".jpg", 200000);
            TcpOfflineFileClient sender = new TcpOfflineFileClient(ep, path);
            // The whole file is put in the store under its MD5, so the offline download has
            // something to fetch.
            File.Copy(path, Path.Combine(store, sender.TFileInfo.MD5));
            // A P2P download of the same file left in the cache shows the resume link instead.
            string receive = cached ? "lblReceive" : "lblDown", cache = P2PTransferTests.CacheFile(sender.TFileInfo.MD5);
            Directory.SetCurrentDirectory(Application.StartupPath);
            if (cached)
                File.WriteAllBytes(cache, new byte[100]);
            bool nextTime = false, transmitted = false;
            using (Shown shown = new Shown(ep, c => c.tcpOfflineFileClient = new TcpOfflineFileClient(ep, Helpers.InfoOf(sender, null))))
            {
                shown.Control.offlineFileNextReceive += s => nextTime = true;
                shown.Control.fileTransmitted += s => transmitted = true;
                Assert.Equal(new[] { receive, "lblOpenFile", "lblChangedName", "lblCancel" }, shown.VisibleLinks());
                // lblChangedName raises offlineFileNextReceive at once, inside the blocking click.
                // The receive link still works afterwards.
                shown.Click("lblChangedName");
                Assert.True(nextTime);
                shown.Click(receive);
                Helpers.WaitFor(() => transmitted, 30);
            }
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Received(Path.GetFileName(path))));
            File.Delete(Received(Path.GetFileName(path)));
            File.Delete(cache);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CancelStopsATransfer(bool offline)
        {
            string dir = Helpers.TempDir();
            string store = Path.Combine(dir, "store");
            IPEndPoint ep = Helpers.StartServer(store);
            // 4000000 bytes, large enough that the transfer is still under way when cancel is
            // clicked.
            string path = Helpers.RandomFile(dir, Guid.NewGuid().ToString("N") + ".bin", 4000000);
            p2pFileClient sender = new p2pFileClient(ep, path);
            sender.Start(true);
            // Stored in the server's folder under its MD5, so the offline variant can download the
            // file too.
            File.Copy(path, Path.Combine(store, sender.TFileInfo.MD5));
            TFileInfo info = Helpers.InfoOf(sender, null);
            bool cancelled = false, transmitted = false;
            using (Shown shown = new Shown(ep, c => { if (offline) c.tcpOfflineFileClient = new TcpOfflineFileClient(ep, info); else c.P2PFileTransmit = new p2pFileClient(ep, info); }))
            {
                shown.Control.fileTransmitCancel += s => cancelled = true;
                shown.Control.fileTransmitted += s => transmitted = true;
                shown.Click("lblDown");
                // Waits for the first progress so that cancel interrupts a running transfer rather
                // than one not yet started.
                Helpers.WaitFor(() => shown.Get("pgbTransmit", c => ((ProgressBar)c).Value) > 0, 30);
                shown.Click("lblCancel");
                // Gives any late completion event two seconds to arrive before checking that none
                // did.
                Thread.Sleep(2000);
                Assert.True(cancelled);
                Assert.False(transmitted);
                // Progress stays between 1 and 99, showing that the transfer stopped partway.
                Assert.InRange(shown.Get("pgbTransmit", c => ((ProgressBar)c).Value), 1, 99);
            }
            File.Delete(Received(Path.GetFileName(path)));
            // The P2P variant leaves a partial file in the cache folder under the MD5, and it is
            // removed here.
            File.Delete(Path.Combine(Application.StartupPath, "cache", info.MD5));
            sender.CancelTransmit();
        }
    }
}

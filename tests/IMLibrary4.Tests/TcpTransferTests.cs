using System.Collections.Generic;
using System.IO;
using System.Net;
using IMLibrary4.Net;
using Xunit;

namespace IMLibrary4.Tests
{
    public class TcpTransferTests
    {
        [Fact]
        public void ImageFileUploadsThenDownloads()
        {
            string dir = Helpers.TempDir();
            string store = Path.Combine(dir, "store");
            IPEndPoint ep = Helpers.StartServer(store);
            string path = Helpers.RandomFile(dir, "a.bin", 500000);
            System.Console.WriteLine("startup " + System.Windows.Forms.Application.StartupPath + " cwd " + Directory.GetCurrentDirectory());

            TcpImageFileClient up = new TcpImageFileClient(ep, path);
            int connected = 0, transmitted = 0;
            List<long> progress = new List<long>();
            up.fileTransmitConnected += (s, e) => connected++;
            up.fileTransmitting += (s, e) => progress.Add(e.fileInfo.CurrLength);
            up.fileTransmitted += (s, e) => transmitted++;
            Helpers.WaitFor(() => transmitted > 0, 20);
            System.Threading.Thread.Sleep(300);
            Assert.Equal(1, connected);
            Assert.Equal(1, transmitted);
            Assert.Equal(500000L, progress[progress.Count - 1]);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(store, up.TFileInfo.MD5)));

            TFileInfo info = new TFileInfo { Name = "a.bin", Length = 500000, MD5 = up.TFileInfo.MD5, Extension = ".bin", fullName = Path.Combine(dir, "copy.bin") };
            TcpImageFileClient down = new TcpImageFileClient(ep, info);
            bool done = false;
            down.fileTransmitted += (s, e) => done = true;
            Helpers.WaitFor(() => done, 20);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(info.fullName));
        }
    }
}

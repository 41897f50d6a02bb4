/*
 * Shared setup for the test classes: fresh temp folders, files of random bytes, a local FileServer
 * on a free port, the file description a receiving client is built from, and a polling wait. The
 * assembly attribute turns off parallel test runs, so tests that share the cache folder under the
 * startup path, or that open forms, run one at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using IMLibrary4.Net;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IMLibrary4.Tests
{
    static class Helpers
    {
        /// <summary>
        /// Random is not thread-safe, so RandomFile locks on this one instance.
        /// </summary>
        static readonly Random random = new Random();

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "imlib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string RandomFile(string dir, string name, int length)
        {
            byte[] data = new byte[length];
            lock (random)
                random.NextBytes(data);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        public static IPEndPoint StartServer(string folder, bool relayOnly = false)
        {
            FileServer server = new FileServer(folder, relayOnly);
            // Passing 0 asks for a free port, and the endpoint is built from server.Port only
            // after Start has run.
            server.Start(0);
            return new IPEndPoint(IPAddress.Loopback, server.Port);
        }

        /// <summary>
        /// What a message tells the receiving end of the file a sender offers.
        /// </summary>
        public static TFileInfo InfoOf(FileTransmitBase sender, string fullName)
        {
            // Copies only name, length, MD5 and extension from the sender; fullName is the
            // receiver's own target path.
            TFileInfo s = sender.TFileInfo;
            return new TFileInfo { Name = s.Name, Length = s.Length, MD5 = s.MD5, Extension = s.Extension, fullName = fullName };
        }

        public static void WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Polls every 50 ms until the deadline, then checks once more so that a success at the
            // last moment still passes.
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(50);
            if (!condition())
                throw new TimeoutException();
        }
    }
}

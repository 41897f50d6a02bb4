/*
 * Reads a whole file into a byte array and appends a byte array to a file. Each method opens its
 * own FileStream and closes it in a finally block, so the handle is freed even when the I/O
 * throws.
 */
namespace IMLibrary4.IO
{
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public sealed class OpFile
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Read(string fileName)
        {
            // Stays null when the file does not exist, so callers must test for null; an existing
            // empty file yields a zero-length array.
            byte[] data = null;
            if (File.Exists(fileName))
            {
                FileInfo info = new FileInfo(fileName);
                data = new byte[info.Length];
                FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                try
                {
                    stream.Seek(0L, SeekOrigin.Begin);
                    stream.Read(data, 0, data.Length);
                }
                finally
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
            return data;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Write(byte[] data, string fileName)
        {
            // Append creates a missing file and writes after existing content, so two calls with
            // the same bytes store them twice.
            FileStream stream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Read);
            try
            {
                stream.Write(data, 0, data.Length);
            }
            finally
            {
                stream.Close();
                stream.Dispose();
            }
            return true;
        }
    }
}

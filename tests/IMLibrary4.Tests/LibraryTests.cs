/*
 * Tests for the library parts that need no network transfer: message serialization round trips and
 * the rejection of non-messages, hashing, file appending, DataTable and DataSet to XML,
 * property-grid display names, and the message box helper. Tests that need files create them in a
 * new temp folder.
 */
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IMLibrary4.IO;
using IMLibrary4.Net;
using IMLibrary4.Operation;
using IMLibrary4.Protocol;
using IMLibrary4.Security;
using PropertyGirdBaseObject;
using Xunit;

namespace IMLibrary4.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Serializes with XMLFactory and parses the result back with Factory. The serialized form
        /// must be a single line even when a field holds a newline, and IsType fails if the parser
        /// returns null or another type.
        /// </summary>
        static T RoundTrip<T>(T msg) where T : Element
        {
            string line = XMLFactory.CreateXMLMsg(msg);
            Assert.DoesNotContain("\n", line);
            return Assert.IsType<T>(Factory.CreateInstanceObject(line));
        }

        [Fact]
        public void MessagesComeBackMemberForMember()
        {
            // Covers angle brackets and a newline in Password, a space in Name, a length beyond 32
            // bits (1L << 40), and bytes 0, 10 and 255 in the block. Byte 10 is a newline, so the
            // block cannot appear raw in the single-line text.
            ImageFileMsg image = RoundTrip(new ImageFileMsg { from = "a", to = "b", id = "1", version = "4", Password = "p<\n>", type = type.ResponseImageFile, Name = "x y.png", Length = 1L << 40, LastLength = 7, MD5 = "ABC", Extension = ".png", fileBlock = new byte[] { 0, 10, 255 } });
            // Boxed values are compared, so LastLength must come back as 7L, a long, and not as
            // the int 7.
            Assert.Equal(new object[] { "a", "b", "1", "4", "p<\n>", type.ResponseImageFile, "x y.png", 1L << 40, 7L, "ABC", ".png" },
                new object[] { image.from, image.to, image.id, image.version, image.Password, image.type, image.Name, image.Length, image.LastLength, image.MD5, image.Extension });
            Assert.Equal(new byte[] { 0, 10, 255 }, image.fileBlock);

            // IP addresses and ports must come back as typed values; the IPAddress instances are
            // compared by value.
            P2PFileMsg p2p = RoundTrip(new P2PFileMsg { MD5 = "M", Name = "n", Length = 3, Extension = ".e", remoteIP = IPAddress.Parse("10.1.2.3"), remotePort = 4000, LocalIP = IPAddress.Loopback, LocalPort = 5000 });
            Assert.Equal(new object[] { "M", "n", 3L, ".e", IPAddress.Parse("10.1.2.3"), 4000, IPAddress.Loopback, 5000 },
                new object[] { p2p.MD5, p2p.Name, p2p.Length, p2p.Extension, p2p.remoteIP, p2p.remotePort, p2p.LocalIP, p2p.LocalPort });

            EditPassword edit = RoundTrip(new EditPassword { OldPassword = "old", NewPassword = "new", from = "u1", to = "server" });
            Assert.Equal(new[] { "old", "new", "u1", "server" }, new[] { edit.OldPassword, edit.NewPassword, edit.from, edit.to });
        }

        [Fact]
        public void TextThatIsNoMessageGivesNull()
        {
            // Plain text, an unknown element name, and a known element whose numeric attribute
            // does not parse must each give null rather than throw.
            Assert.Null(Factory.CreateInstanceObject("hello"));
            Assert.Null(Factory.CreateInstanceObject("<Unknown a=\"1\"/>"));
            Assert.Null(Factory.CreateInstanceObject("<ImageFileMsg Length=\"many\"/>"));
        }
    }

    public class HelperTests
    {
        [Fact]
        public void HasherGivesUpperCaseHex()
        {
            string path = Path.Combine(Helpers.TempDir(), "abc.txt");
            File.WriteAllText(path, "abc");
            // The expected values are upper-case hex digests of the three bytes "abc". The
            // byte-array overload must match the file overload, and a missing file gives an empty
            // string instead of an exception.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hasher.GetMD5Hash(path));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Hasher.GetSHA1Hash(path));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hasher.GetMD5Hash(new byte[] { 97, 98, 99 }));
            Assert.Equal("", Hasher.GetMD5Hash(path + ".missing"));
        }

        [Fact]
        public void OpFileReadsAndAppends()
        {
            string path = Path.Combine(Helpers.TempDir(), "f.bin");
            // Reading a file that does not exist gives null, and each Write appends, so the two
            // writes leave 1, 2, 3.
            Assert.Null(OpFile.Read(path));
            OpFile.Write(new byte[] { 1, 2 }, path);
            OpFile.Write(new byte[] { 3 }, path);
            Assert.Equal(new byte[] { 1, 2, 3 }, OpFile.Read(path));
        }

        [Fact]
        public void DataToXmlHoldsTheRows()
        {
            DataTable table = new DataTable("users");
            table.Columns.Add("name");
            table.Rows.Add("alice");
            table.Rows.Add("bob");
            DataTable other = new DataTable("groups");
            other.Columns.Add("title");
            other.Rows.Add("staff");
            DataSet set = new DataSet();
            set.Tables.Add(table);
            set.Tables.Add(other);
            // A table, a set holding it as table 0, and the table's default view must all
            // serialize the same rows. The second argument selects table 1 of the set, and a null
            // table gives an empty string.
            foreach (string xml in new[] { DataToXml.CDataToXml(table), DataToXml.CDataToXml(set), DataToXml.CDataToXml(table.DefaultView) })
            {
                Assert.Contains("<name>alice</name>", xml);
                Assert.Contains("<name>bob</name>", xml);
            }
            Assert.Contains("<title>staff</title>", DataToXml.CDataToXml(set, 1));
            Assert.Equal("", DataToXml.CDataToXml((DataTable)null));
        }

        /// <summary>
        /// The test relies on a BaseObject subclass to expose showText as DisplayName through
        /// TypeDescriptor; Port has no attribute, so its display name stays "Port".
        /// </summary>
        class Settings : BaseObject
        {
            [showText("Server address")]
            public string Server { get; set; }
            public int Port { get; set; }
        }

        [Fact]
        public void PropertyGridShowsShowTextAndEditsValues()
        {
            Settings settings = new Settings { Server = "a", Port = 1 };
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(settings);
            PropertyDescriptor server = props["Server"], port = props["Port"];
            Assert.Equal("Server address", server.DisplayName);
            Assert.Equal("Port", port.DisplayName);
            Assert.Equal("a", server.GetValue(settings));
            // Values set through the descriptors must reach the real properties.
            server.SetValue(settings, "b");
            port.SetValue(settings, 2);
            Assert.Equal("b", settings.Server);
            Assert.Equal(2, settings.Port);
        }

        [Fact]
        public void MsgShowOpensAMessageBox()
        {
            // MsgShow does not return until its box is closed, so it runs on a separate thread,
            // and the test finds the box in Application.OpenForms.
            Thread ui = new Thread(() => Global.MsgShow("hello there"));
            ui.Start();
            Form box = null;
            // The test also waits for the handle, because Invoke below needs one.
            Helpers.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault()) != null && box.IsHandleCreated, 20);
            // Reads the shown text from the private field msgbox_text by reflection, which ties
            // the test to that field name.
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            // Close is marshalled to the box's own thread; after that the UI thread must end
            // within ten seconds.
            box.Invoke(new MethodInvoker(box.Close));
            Assert.True(ui.Join(10000));
            Assert.Equal("hello there", text);
        }
    }
}

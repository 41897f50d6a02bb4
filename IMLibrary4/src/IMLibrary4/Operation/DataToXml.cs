/*
 * Serializes a DataTable to an XML string by writing it through an XmlTextWriter into a memory
 * stream as UTF-16, then decoding those bytes back to text. The DataSet and DataView overloads
 * only pick a table and forward to the DataTable version.
 */
namespace IMLibrary4.Operation
{
    using System;
    using System.Data;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml;

    public class DataToXml
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CDataToXml(DataTable dt)
        {
            // A null table yields an empty string instead of an exception.
            if (dt == null)
            {
                return "";
            }
            MemoryStream ws = null;
            XmlTextWriter xmlWriter = null;
            try
            {
                ws = new MemoryStream();
                // Little-endian UTF-16 without a byte-order mark matches the default
                // UnicodeEncoding used for decoding below, so the text gets no leading mark
                // character.
                xmlWriter = new XmlTextWriter(ws, new UnicodeEncoding(false, false));
                dt.WriteXml(xmlWriter);
                int count = (int) ws.Length;
                byte[] temp = new byte[count];
                ws.Seek(0L, SeekOrigin.Begin);
                ws.Read(temp, 0, count);
                return new UnicodeEncoding().GetString(temp).Trim();
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.Close();
                    ws.Close();
                    ws.Dispose();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CDataToXml(DataSet ds)
        {
            return CDataToXml(ds, -1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CDataToXml(DataSet ds, int tableIndex)
        {
            // -1 means no index was given, so the first table is used; for example CDataToXml(ds)
            // passes -1 and serializes ds.Tables[0].
            if (tableIndex != -1)
            {
                return CDataToXml(ds.Tables[tableIndex]);
            }
            return CDataToXml(ds.Tables[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CDataToXml(DataView dv)
        {
            return CDataToXml(dv.Table);
        }
    }
}

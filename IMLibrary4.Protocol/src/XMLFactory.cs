/*
 * Turns a message object into one line of XML and back by reflection. CreateXMLMsg writes an
 * element named after the class, with an invariant-culture attribute for each writable property.
 * CreateInstanceObject finds that class beside Element, creates it and converts each attribute
 * back, so the two methods must keep the same formats.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;
using IMLibrary4.Protocol;

namespace IMLibrary4.Net
{
    /// <summary>
    /// Writes a message as one line of XML: an element named after the message's class, with an
    /// attribute for each of its public properties that has a value.
    /// </summary>
    public class XMLFactory
    {
        public static string CreateXMLMsg(Element e)
        {
            StringWriter sw = new StringWriter();
            // Entitize writes line breaks in attribute values as character references, which keeps
            // the message on one line.
            using (XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize }))
            {
                xw.WriteStartElement(e.GetType().Name);
                foreach (PropertyInfo p in e.GetType().GetProperties())
                {
                    // Read-only and null properties are skipped, as are values that are neither
                    // byte[], IPAddress nor IConvertible; enums are IConvertible and are written
                    // by name.
                    object value = p.CanWrite ? p.GetValue(e, null) : null;
                    if (value is byte[])
                        xw.WriteAttributeString(p.Name, Convert.ToBase64String((byte[])value));
                    else if (value is IPAddress || value is IConvertible)
                        xw.WriteAttributeString(p.Name, Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                xw.WriteEndElement();
            }
            return sw.ToString();
        }
    }

    /// <summary>
    /// Reads a line written by XMLFactory back into a message of the same class and values.
    /// </summary>
    public class Factory
    {
        public static object CreateInstanceObject(string xml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                // Only a class in Element's assembly and namespace that derives from Element is
                // created; any other name gives null.
                Type t = typeof(Element).Assembly.GetType(typeof(Element).Namespace + "." + doc.DocumentElement.Name);
                if (t == null || !typeof(Element).IsAssignableFrom(t))
                    return null;
                object obj = Activator.CreateInstance(t);
                foreach (XmlAttribute a in doc.DocumentElement.Attributes)
                {
                    // An attribute with no matching property makes p null and throws, so the catch
                    // returns null for the whole message.
                    PropertyInfo p = t.GetProperty(a.Name);
                    Type pt = p.PropertyType;
                    object value;
                    if (pt == typeof(byte[])) value = Convert.FromBase64String(a.Value);
                    else if (pt == typeof(IPAddress)) value = IPAddress.Parse(a.Value);
                    else if (pt.IsEnum) value = Enum.Parse(pt, a.Value);
                    else value = Convert.ChangeType(a.Value, pt, CultureInfo.InvariantCulture);
                    p.SetValue(obj, value, null);
                }
                return obj;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

/*
 * Holds one piece of template code text together with where it goes: a target element name, a
 * point within it and a smart-format flag. Code does its own XML mapping: the settings are
 * attributes and the text is element content, written back as CDATA, and attributes equal to their
 * defaults (codePoint StartOfElement, smartFormat true) are left out on write. CodeIdGenerator
 * supplies missing ids from a static counter shared by all Code objects.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace ObraTor.AutoCode.Templates
{
    [XmlRoot(Namespace = "http://schemas.obrator.net/AutoCode/v3.0", ElementName = "Code")]
    public class Code : IXmlSerializable
    {
        private string _id;
        private string _codeElement = "Selection";
        private CodePoints _codePoint = CodePoints.StartOfElement;
        private bool _smartFormat = true;
        private string _data = string.Empty;

        public Code()
        {

        }

        /// <summary>
        /// Reading Id assigns the next generated id when none was set, so the first read changes
        /// state; WriteXml checks the field, so a Code whose Id was never read or set is written
        /// with no id attribute.
        /// </summary>
        public string Id
        {
            get
            {
                if (_id == null)
                {
                    _id = CodeIdGenerator.NewId();
                }

                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string CodeElement
        {
            get
            {
                return _codeElement;
            }
            set
            {
                _codeElement = value;
            }
        }

        public CodePoints CodePoint
        {
            get
            {
                return _codePoint;
            }
            set
            {
                _codePoint = value;
            }
        }

        public bool SmartFormat
        {
            get
            {
                return _smartFormat;
            }
            set
            {
                _smartFormat = value;
            }
        }

        public string Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads attributes first, ignoring names ReadProperty doesn't know, then the content.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                ReadProperty(reader.Name, reader.Value);

                while (reader.MoveToNextAttribute())
                {
                    ReadProperty(reader.Name, reader.Value);
                }

                // Back on the element, so IsEmptyElement tells about it and not the last attribute.
                reader.MoveToElement();
            }

            // An empty element has no separate end tag, so ReadStartElement/ReadEndElement would
            // fail; Skip moves past it and Data keeps its earlier value, an empty string on a new
            // Code.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();

                // Now read text data.
                _data = reader.ReadContentAsString();

                reader.ReadEndElement();
            }
            else
            {
                reader.Skip();
            }
        }

        private void ReadProperty(string name, string value)
        {
            switch (name)
            {
                case "id":
                    _id = value;
                    break;
                case "codeElement":
                    _codeElement = value;
                    break;
                case "codePoint":
                    // Case-sensitive: "StartOfElement" parses but "startofelement" throws
                    // ArgumentException, as does any name that is not a CodePoints member.
                    _codePoint = (CodePoints)Enum.Parse(typeof(CodePoints), value, false);
                    break;
                case "smartFormat":
                    // Any value other than "true" in any letter case, such as "1" or "yes", gives
                    // false.
                    _smartFormat = String.Compare(value, "true", true) == 0;
                    break;
            }
        }

        /// <summary>
        /// Attributes are written before the CDATA because XML allows no attribute once content has
        /// started.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Write attributes.
            if (_id != null)
            {
                writer.WriteStartAttribute("id");
                writer.WriteValue(_id);
                writer.WriteEndAttribute();
            }

            if (_codeElement != null)
            {
                writer.WriteStartAttribute("codeElement");
                writer.WriteValue(_codeElement);
                writer.WriteEndAttribute();
            }

            if (_codePoint != CodePoints.StartOfElement)
            {
                writer.WriteStartAttribute("codePoint");
                writer.WriteValue(_codePoint.ToString());
                writer.WriteEndAttribute();
            }

            if (_smartFormat == false)
            {
                writer.WriteStartAttribute("smartFormat");
                writer.WriteValue("false");
                writer.WriteEndAttribute();
            }

            writer.WriteCData(_data);
        }
    }

    public class CodeIdGenerator
    {
        private static int _index = 0;

        public static void Reset()
        {
            _index = 0;
        }

        /// <summary>
        /// Pre-increments, so after Reset the first id is "Code001"; D3 pads to three digits but
        /// never truncates, so the 1000th is "Code1000".
        /// </summary>
        public static string NewId()
        {
            ++_index;
            return String.Format("Code{0:D3}", _index);
        }
    }
}

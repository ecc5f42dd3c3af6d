/*
 * Base for template elements whose only payload is text (Execute, Render and Script derive from
 * it): ReadXml takes the element's text, CDATA sections included, into Data, and WriteXml writes
 * Data back as one CDATA section. Attributes are neither read nor written.
 */
namespace ObraTor.AutoCode.Templates
{
    using System;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Xml;

    [Serializable()]
    [XmlRootAttribute(Namespace = "http://schemas.obrator.net/AutoCode/v3.0")]
    public class ElementData : IXmlSerializable
    {
        private string _data = string.Empty;

        public ElementData()
        {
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

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // An empty element has no end tag to read, so Skip steps past it and Data stays empty.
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

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteCData(_data);
        }

        #endregion
    }
}

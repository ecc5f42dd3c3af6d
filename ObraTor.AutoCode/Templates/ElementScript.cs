/*
 * Maps the template's Script element; its text content is kept in Data by ElementData's reading
 * and writing.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ObraTor.AutoCode.Templates
{
    [Serializable()]
    [XmlRootAttribute(Namespace = "http://schemas.obrator.net/AutoCode/v3.0", ElementName = "Script")]
    public class ElementScript: ElementData
    {
        public ElementScript()
        {
        }
    }
}

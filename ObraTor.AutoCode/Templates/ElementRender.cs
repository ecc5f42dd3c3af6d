/*
 * Maps the template's Render element, whose text ElementData keeps in Data, with no attributes
 * read.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ObraTor.AutoCode.Templates
{
    [Serializable()]
	[XmlRootAttribute("Render", Namespace="http://schemas.obrator.net/AutoCode/v3.0")]
    public class ElementRender : ElementData
    {
        public ElementRender()
        {
        }
    }
}

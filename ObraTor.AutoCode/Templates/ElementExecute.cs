/*
 * Maps the template's Execute element; ElementData reads and writes its text as Data.
 */
namespace ObraTor.AutoCode.Templates
{
	using System;
	using System.Xml.Serialization;
  using System.Xml.Schema;

	[Serializable()]
    [XmlRootAttribute("Execute", Namespace="http://schemas.obrator.net/AutoCode/v3.0")]
    public class ElementExecute : ElementData
    {
        public ElementExecute()
        {
        }
    }
}

/*
 * Root Commands element of a template file; as a List of ElementCommand, it gets one entry from
 * XmlSerializer for each child command element, in document order.
 */
namespace ObraTor.AutoCode.Templates
{
    using System.Xml.Serialization;
    using System;
    using System.Collections.Generic;

    [Serializable()]
    [XmlRootAttribute("Commands", Namespace = "http://schemas.obrator.net/AutoCode/v3.0")]
    public class ElementCommands : List<ElementCommand>
    {
        public ElementCommands()
        {
        }
    }
}

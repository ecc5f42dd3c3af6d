/*
 * Maps the template's Selection element, adding a clearSelection attribute and a SelectText child
 * element to ElementPosition; when these are absent from the XML they stay false and null.
 */
namespace ObraTor.AutoCode.Templates
{
    using System;
    using System.Xml.Serialization;

    [Serializable()]
    [XmlRootAttribute("Selection", Namespace = "http://schemas.obrator.net/AutoCode/v3.0")]
    public class ElementSelection : ElementPosition
    {
        private bool _clearSelection;
        private string _selectText;

        public ElementSelection()
        {
        }

        [XmlAttributeAttribute("clearSelection")]
        public bool ClearSelection
        {
            get
            {
                return _clearSelection;
            }
            set
            {
                _clearSelection = value;
            }
        }

        /// <summary>
        /// With no name given, the child element is matched by the property name, SelectText.
        /// </summary>
        [XmlElementAttribute]
        public string SelectText
        {
            get
            {
                return _selectText;
            }
            set
            {
                _selectText = value;
            }
        }
    }
}

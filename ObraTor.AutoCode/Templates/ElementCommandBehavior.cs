/*
 * Maps a template's CommandBehavior element for XmlSerializer, with three nested parts:
 * CommandLine (the shortcut word and whether it must be the first or last word), ActiveDocument
 * (whether a document and a selection are needed, and which file extensions) and Execution
 * (timeout and debug flags). XmlSerializer calls the parameterless constructors and then sets only
 * what the XML contains, so absent attributes keep the field defaults and absent child elements
 * keep the objects the outer constructor created. TemplateWrapper reads these settings to decide
 * whether a command applies before compiling it.
 */
namespace ObraTor.AutoCode.Templates
{
    using System;
    using System.Xml.Serialization;

    [Serializable()]
    [XmlRootAttribute("CommandBehavior", Namespace = "http://schemas.obrator.net/AutoCode/v3.0")]
    public class ElementCommandBehavior 
    {
        /// <summary>
        /// Selects which word of the typed line TemplateWrapper compares with Shortcut: the first
        /// word or the last.
        /// </summary>
        public enum ShortcutPositions
        {
            First,
            Last
        };

        [Serializable()]
        [XmlRootAttribute("CommandLine", Namespace = "http://schemas.obrator.net/AutoCode/v3.0")]
        public class ElementCommandLine
        {
            private string _shortcut;
            /// <summary>
            /// The last word is matched unless the template says shortcutPosition="First";
            /// XmlSerializer expects the member names exactly as written.
            /// </summary>
            private ShortcutPositions _shortcutPosition = ShortcutPositions.Last;
            private string _delimiter = " ";

            public ElementCommandLine()
            {
            }

            /// <summary>
            /// Left null when the attribute is absent; CommandTemplate's validation rejects such a
            /// command.
            /// </summary>
            [XmlAttributeAttribute("shortcut")]
            public string Shortcut
            {
                get
                {
                    return _shortcut;
                }
                set
                {
                    _shortcut = value;
                }
            }

            [XmlAttributeAttribute("shortcutPosition")]
            public ShortcutPositions ShortcutPosition
            {
                get
                {
                    return _shortcutPosition;
                }
                set
                {
                    _shortcutPosition = value;
                }
            }

            [XmlAttributeAttribute("delimiter")]
            public string Delimiter
            {
                get
                {
                    return _delimiter;
                }
                set
                {
                    _delimiter = value;
                }
            }

            /// <summary>
            /// Has no setter, so XmlSerializer neither reads nor writes it; it only interprets
            /// ShortcutPosition.
            /// </summary>
            public bool ShortcutIsFirst
            {
                get
                {
                    return _shortcutPosition == ShortcutPositions.First;
                }
            }
        }

        [Serializable()]
        [XmlRootAttribute("ActiveDocument", Namespace = "http://schemas.obrator.net/AutoCode/v3.0")]
        public class ElementActiveDocument
        {
            /// <summary>
            /// Defaults when the ActiveDocument element or its attributes are missing: a document
            /// is required, a selection is not, and any extension is accepted.
            /// </summary>
            private bool _requiresSelection = false;
            private bool _required = true;
            /// <summary>
            /// "*" accepts every document only as the whole value; any other text is split on ';'
            /// and each part compared, ignoring case, with the context's extension, so "cs;vb"
            /// accepts an extension reported as "VB", while "*;cs" does not act as a wildcard.
            /// </summary>
            private string _extensions = "*";

            public ElementActiveDocument()
            {
            }

            [XmlAttributeAttribute("required")]
            public bool Required
            {
                get
                {
                    return _required;
                }
                set
                {
                    _required = value;
                }
            }

            [XmlAttributeAttribute("extensions")]
            public string Extensions
            {
                get
                {
                    return _extensions;
                }
                set
                {
                    _extensions = value;
                }
            }

            [XmlAttributeAttribute("requiresSelection")]
            public bool RequiresSelection
            {
                get
                {
                    return _requiresSelection;
                }
                set
                {
                    _requiresSelection = value;
                }
            }
        }

        [Serializable()]
        [XmlRootAttribute("Execution", Namespace = "http://schemas.obrator.net/AutoCode/v3.0")]
        public class ElementExecution
        {
            /// <summary>
            /// Zero and false when the attributes are absent; TemplateWrapper passes them on
            /// through its Timeout and Debug properties.
            /// </summary>
            private int _timeout;
            private bool _debug;

            public ElementExecution()
            {
            }

            [XmlAttributeAttribute("timeout")]
            public int Timeout
            {
                get
                {
                    return _timeout;
                }
                set
                {
                    _timeout = value;
                }
            }

            [XmlAttributeAttribute("debug")]
            public bool Debug
            {
                get
                {
                    return _debug;
                }
                set
                {
                    _debug = value;
                }
            }
        }

		private ElementCommandLine _commandLine;
		private ElementActiveDocument _activeDocument;
		private ElementExecution _execution;

        private string _errorMessage = String.Empty;

		/// <summary>
		/// Creating all three parts here keeps CommandLine, ActiveDocument and Execution non-null
		/// when the XML omits those elements; TemplateWrapper dereferences them without null
		/// checks.
		/// </summary>
		public ElementCommandBehavior()
		{
            _commandLine = new ElementCommandLine();
            _activeDocument = new ElementActiveDocument();
            _execution = new ElementExecution();
		}

        [XmlElementAttribute("CommandLine")]
        public ElementCommandLine CommandLine
        {
            get
            {
                return _commandLine;
            }
            set
            {
                _commandLine = value;
            }
        }

        [XmlElementAttribute("ActiveDocument")]
        public ElementActiveDocument ActiveDocument
        {
            get
            {
                return _activeDocument;
            }
            set
            {
                _activeDocument = value;
            }
        }

        [XmlElementAttribute("Execution")]
        public ElementExecution Execution
        {
            get
            {
                return _execution;
            }
            set
            {
                _execution = value;
            }
        }
    }
}

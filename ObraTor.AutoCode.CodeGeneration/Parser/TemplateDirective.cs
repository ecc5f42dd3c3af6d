using System;
using System.Collections.Specialized;

namespace ObraTor.AutoCode.CodeGeneration.Parser
{
	/// <summary>
	/// Parses text of the form name attr="v" attr2='w'. Names and attribute keys are lowercased,
	/// and errors go to ErrorMessage instead of being thrown.
	/// </summary>
	public class TemplateDirective : TemplateElement
	{
		private string _name;
		private StringDictionary _attributes;
		private string _errorMessage;

		public TemplateDirective(TemplateElementType elementType, string text) : base(elementType, text)
		{
			_attributes = new StringDictionary();
			_errorMessage = string.Empty;
			
			Parse(text);
		}

		public string Name
		{
			get { return _name; }
		}
		public StringDictionary Attributes
		{
			get { return _attributes; }
		}
		public bool IsValid
		{
			// Valid means no error message was recorded.
			get { return _errorMessage == string.Empty; }
		}
		public string ErrorMessage
		{
			get { return _errorMessage; }
		}

		public void Parse(string text)
		{
			_name = ReadToken(ref text).ToLower();

			if (_name != string.Empty)
			{
				// A name with nothing after it also lands in the else branch and is reported as
				// "Missing directive properties", so every directive needs at least one attribute.
				if (text.Length > 0 && Char.IsWhiteSpace(text[0])) // space after word
				{
					if (ReadProperty(ref text))
					{
						text = text.Trim();
						// A failed ReadProperty can leave text unchanged, so the loop stops at the
						// first wrong property.
						while (text != string.Empty)
						{
							if (!ReadProperty(ref text))
							{
								_errorMessage = "Wrong directive property";
								break;
							}
						}
					}
					else
					{
						_errorMessage = "Wrong directive properties";
					}
				}
				else
				{
					_errorMessage = text.Length > 0 ? "Missing directive name" : "Missing directive properties";
				}
			}
			else
			{
				_errorMessage = "Empty directive";
			}
		}

		public bool ReadProperty(ref string text)
		{
			string name = ReadToken(ref text);
		
			if (name != string.Empty && ReadSymbol(ref text, '='))
			{
				string value = ReadQuotedValue(ref text);

				// A repeated attribute is a wrong property, since StringDictionary.Add would throw.
				if (value != null && !_attributes.ContainsKey(name))	// all is well
				{
					_attributes.Add(name.ToLower(), value);
					return true;
				}
			}
			return false;
		}

		private string ReadToken(ref string text)
		{
			// strip leading spaces
			text = text.TrimStart(new char[]{});

			string str = "";
			int i;
			for (i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				// '=' ends a token, so "a=b" splits into the name "a" and then the '=' symbol.
				if (Char.IsWhiteSpace(ch) || ch == '=')
				{
					break;
				}

				if (!Char.IsWhiteSpace(ch))
				{
					str += ch;
				}
			}

			text = text.Substring(i);
			return str;
		}
		private string ReadQuotedValue(ref string text)
		{
			// strip leading spaces
			text = text.TrimStart(new char[]{});

			// At least an opening and a closing quote are needed. The value stops at the first
			// matching quote, and there are no escapes.
			if (text.Length > 1) // minimum length = 2
			{
				if (text[0] == '"' || text[0] == '\'')
				{
					char delimiter = '"';
					if (text[0] == '\'')
					{
						delimiter = '\'';
					}

					int end = 1;
					string result = "";
					for (; end < text.Length; end++)
					{
						char ch = text[end];
						if (ch == delimiter)
						{
							break;
						}
						result += ch;
					}
					// If no closing quote is found, null is returned and text is left untouched.
					if (end < text.Length)
					{
						text = text.Substring(end + 1);
						return result;
					}
				}
			}
			return null;
		}
		private bool ReadSymbol(ref string text, char symbol)
		{
			// strip leading spaces
			text = text.TrimStart(new char[]{});

			if (text.Length > 0 && text[0] == symbol)
			{
				text = text.Substring(1);
				return true;
			}
			return false;
		}
	}
}

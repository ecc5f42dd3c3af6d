/*
 * Parses an element's text into a name and key=value properties. The first run of non-whitespace
 * characters becomes Name, and each whitespace-separated name=value pair after it goes into
 * Properties. Example: "Header  title=Main width=80" gives Name "Header" and properties title→Main
 * and width→80.
 */
using System;
using System.Collections;

namespace ObraTor.AutoCode.CodeGeneration.Parser
{
	public class TemplateTemplate : TemplateCode
	{
		private string _name;
		private Hashtable _properties;

		#region Constructors

		public TemplateTemplate(TemplateElementType elementType, string text) : base(elementType, text)
		{
			_properties = new Hashtable();
			Parse(text);
		}

		#endregion

		#region Properties

		public string Name
		{
			get {return _name;}
		}

		public Hashtable Properties
		{
			get {return _properties;}
		}

		#endregion

		#region Methods

		private void Parse(string text)
		{
			text						= ParseName(text.Trim());
			// Empty or whitespace-only text leaves Name empty and adds no properties.
			while (text != "")
			{
				text					= ParseProperty(text);
			}
		}

		private string ParseName(string text)
		{
			string remains				= "";
			string name					= "";
			for (int i = 0; i < text.Length; i++)
			{
				if (!char.IsWhiteSpace(text[i]))
				{
					name += text[i];
				}
				else
				{
					remains				= text.Substring(i);
					break;
				}
			}
			_name						= name;
			return remains.Trim();
		}

		private string ParseProperty(string text)
		{
			string remains				= "";
			string name					= "";
			string value				= "";
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] != '=')
				{
					name	+= text[i];
				}
				else
				{
					for (int j = i+1; j < text.Length; j++)
					{
						if (!char.IsWhiteSpace(text[j]))
						{
							value += text[j];
						}
						else
						{
							remains			= text.Substring(j);
							break;
						}
					}
					break;
				}
			}
			// A token without '=' is stored with an empty value, and a value ends at the first
			// whitespace. A repeated key makes Hashtable.Add throw ArgumentException.
			_properties.Add(name, value);
			return remains.Trim();
		}
		#endregion
	}
}

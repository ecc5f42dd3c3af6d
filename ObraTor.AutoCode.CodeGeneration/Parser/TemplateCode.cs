/*
 * Code element that also keeps its text split into lines. CRLF is turned into LF first, so
 * "a\r\nb" gives ["a","b"], and a trailing break gives a last empty entry.
 */
using System;

namespace ObraTor.AutoCode.CodeGeneration.Parser
{
	public class TemplateCode : TemplateElement
	{
		private string[] _lines;

		public TemplateCode(TemplateElementType elementType, string text) : base(elementType, text)
		{
			string normalizedText = text.Replace("\r\n", "\n");
			_lines =
				normalizedText.Split(new char[]{'\n'});
		}

		public string[] Lines
		{
			get { return _lines; }
		}
	}
}

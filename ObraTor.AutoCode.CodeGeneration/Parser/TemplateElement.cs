/*
 * Base token of a parsed template: its type, its text and the line where it starts. Create picks
 * the subclass by element type and sets the line number after construction, so subclass
 * constructors cannot see it. Type has a setter because AppendElements turns a Literal into a
 * LiteralNL when merging.
 */
using System;

namespace ObraTor.AutoCode.CodeGeneration.Parser
{
	public class TemplateElement
	{
		protected TemplateElementType _elementType;
		protected string _text;
		protected int _lineNumber;

		public static TemplateElement Create(TemplateElementType elementType, string text, int lineNumber)
		{
			TemplateElement element = null;

			switch (elementType)
			{
				case TemplateElementType.Directive:
					element = new TemplateDirective(elementType, text);
					break;
				case TemplateElementType.Code:
					element = new TemplateCode(elementType, text);
					break;
				case TemplateElementType.Script:
					element = new TemplateScript(elementType, text);
					break;
				case TemplateElementType.Template:
					element = new TemplateTemplate(elementType, text);
					break;
				default:
					element = new TemplateElement(elementType, text);
					break;
			}

			element.LineNumber = lineNumber;
			return element;
		}

		public TemplateElement(TemplateElementType elementType, string text)
		{
			_elementType = elementType;
			_text = text;
		}

		public TemplateElementType Type
		{
			get { return _elementType; }
			set { _elementType = value; }
		}
		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}
		public int LineNumber
		{
			get { return _lineNumber; }
			set { _lineNumber = value; }
		}

		/// <summary>
		/// Concatenates only the text; this element keeps its own type and line number.
		/// </summary>
		public void Append(TemplateElement element)
		{
			_text += element.Text;
		}

		public override string ToString()
		{
			return ToString(true);
		}
		public string ToString(bool showLines)
		{
			if (showLines)
			{
				return _elementType.ToString() + " line(" + _lineNumber + ") :" + _text;
			}
			return _elementType.ToString() + ":" + _text;
		}
	}
}

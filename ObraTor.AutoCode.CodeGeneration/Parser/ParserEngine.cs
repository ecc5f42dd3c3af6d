using System;
using System.Collections;
using System.IO;

namespace ObraTor.AutoCode.CodeGeneration.Parser
{
	public class ParserEngine
	{
		TemplateElementCollection _templateElements;
		TemplateDirectiveCollection _directives;
		
		/// <summary>
		/// The line counter is 1-based. Parse resets it, and every helper that consumes a line
		/// break advances it.
		/// </summary>
		int _lineNumber;

		public ParserEngine()
		{
			_templateElements = new TemplateElementCollection();
			_directives = new TemplateDirectiveCollection();
		}

		public TemplateElementCollection TemplateElements
		{
			get { return _templateElements; }
			set { _templateElements = value; }
		}
		public TemplateDirectiveCollection Directives
		{
			get { return _directives; }
		}

		/// <summary>
		/// Parsed elements are appended to whatever _templateElements already holds, and the
		/// directive scan then walks the whole collection, not only the new elements.
		/// </summary>
		public void Load(TextReader reader)
		{
			ArrayList parsedElements = Parse(reader);


			AppendElements(parsedElements);
		
			foreach (TemplateElement element in _templateElements)
			{
				if (element is TemplateDirective)
				{
					_directives.Add((TemplateDirective)element);
				}
			}
		}
		/// <summary>
		/// The loop ends when Read returns -1 at end of stream, and also on a NUL character, since
		/// the test is ch &gt; 0. Each branch leaves the reader just past what it used, so the Read
		/// at the bottom of the loop fetches the next unconsumed character.
		/// </summary>
		private ArrayList Parse(TextReader reader)
		{
			_lineNumber = 1;
			ArrayList arrElements = new ArrayList();
			
			int ch = reader.Read();
			while (ch > 0)
			{
				TemplateElement element;
				
				switch((char)ch)
				{
					case '/': // maybe comment
						ch = reader.Peek();
						if (ch > 0)
						{
							switch((char)ch)
							{
								case '*': // muli line comment
									reader.Read();
									foreach (TemplateElement elem in ParseMultiComment(reader))
									{
										arrElements.Add(elem);
									}
									break;
								case '/':
									reader.Read();
									ch = reader.Peek();
									if (ch == '*') // line comment follwed by mult-line!?
									{
										reader.Read();
										element = TemplateElement.Create(
											TemplateElementType.Literal, "/", _lineNumber);
										arrElements.Add(element);
										foreach (TemplateElement elem in ParseMultiComment(reader))
										{
											arrElements.Add(elem);
										}
									}
									else	// regular line comment
									{
										element = ParseSingleComment(reader, "//");
										arrElements.Add(element);
									}
									break;
								default:
									element = ParseLiteral(reader, "/");
									arrElements.Add(element);
									break;
							}
						}
						else	// last char in stream
						{
							element = ParseLiteral(reader, "/");
							arrElements.Add(element);
						}
						break;
					// Two quotes ("''") start a single-line marker; a lone quote is ordinary
					// literal text.
					case '\'': // single comment?
						ch = reader.Peek();
						if (ch > 0)
						{
							if (ch == '\'')
							{
								reader.Read();
								element = ParseSingleComment(reader, "''");
								arrElements.Add(element);
							}
							else						// single quote
							{
								element = ParseLiteral(reader, "'");
								arrElements.Add(element);
							}
						}
						else // last char in stream
						{
							element = ParseLiteral(reader, "'");
							arrElements.Add(element);
						}
						break;
					// "<%" hands off to ParseMinusPercent, which reads up to "%>"; a lone '<' is
					// literal text.
					case '<':
						ch = reader.Peek();
						if (ch > 0)
						{
							if (ch == '%')
							{
								reader.Read();
								element = ParseMinusPercent(reader);
								arrElements.Add(element);
							}
							else
							{
								element = ParseLiteral(reader, "<");
								arrElements.Add(element);
							}
						}
						else // last char in stream
						{
							element = ParseLiteral(reader, "<");
							arrElements.Add(element);
						}
						break;
					// LF, CR and CRLF each give one empty LiteralNL and one line count. A CR
					// followed by LF is consumed as a single break.
					case '\n':
						element = TemplateElement.Create(
							TemplateElementType.LiteralNL, "", _lineNumber);
						arrElements.Add(element);
						_lineNumber++;
						break;

					case '\r':
						ch = reader.Peek();
						if (ch == '\n')
						{
							ch = reader.Read();	// read the \n
						}

						element = TemplateElement.Create(
							TemplateElementType.LiteralNL, "", _lineNumber);
						arrElements.Add(element);
						_lineNumber++;
						break;

					// An underscore right before a line break is a continuation. Both are dropped
					// and no LiteralNL is emitted, so the next line joins the current one while
					// the counter still advances.
					case '_':
						ch = reader.Peek();
						if (ch == '\n')
						{
							ch = reader.Read();	// skip past underscore
							_lineNumber++;
						}
						else if (ch == '\r')
						{
							reader.Read();	// read the \r

							ch = reader.Peek()	;
							if (ch == '\n')
							{
								ch = reader.Read();	// read the \n
							}
							_lineNumber++;
						}
						else
						{
							element = ParseLiteral(reader, "_");
							arrElements.Add(element);
						}
						break;
					default:
						element = ParseLiteral(reader, ((char)ch).ToString());
						arrElements.Add(element);
						break;
				}
				ch = reader.Read();
			}

			return arrElements;
		}

		/// <summary>
		/// Example: Literal "a", Literal "b", LiteralNL "" become one LiteralNL "ab". After a merge
		/// with a LiteralNL, prev's type changes to LiteralNL, so no later literal joins it and
		/// each merged element spans at most one line. Eval and Code elements also break a run.
		/// </summary>
		private void AppendElements(ArrayList arrElements)
		{
			TemplateElement prev = null;

			foreach (TemplateElement element in arrElements)
			{
				if (prev != null
					&& prev.Type == TemplateElementType.Literal)
				{
					if (element.Type == TemplateElementType.Literal)
					{
						prev.Append(element);
						continue;
					}
					else if(element.Type == TemplateElementType.LiteralNL)
					{
						prev.Append(element);
						prev.Type = TemplateElementType.LiteralNL;
						continue;
					}
				}
				
				_templateElements.Add(element);
				prev = element;
			}
		}

		/// <summary>
		/// Collects characters until one that can start another construct ('/', '\'' or '&lt;'),
		/// which stays in the reader for Parse. A line break is consumed and returned as a
		/// LiteralNL, and an underscore is handled by the case below.
		/// </summary>
		private TemplateElement ParseLiteral(TextReader reader, string chars)
		{
			TemplateElement element;

			int ch = reader.Peek();
			while (ch > 0)
			{
				switch ((char)ch)
				{
					case '/':
						if (chars == "*")
						{
							reader.Read();
							return TemplateElement.Create(
								TemplateElementType.Literal, "*/", _lineNumber);
						}
						return TemplateElement.Create(
							TemplateElementType.Literal, chars, _lineNumber);
					case '\'':
					case '<':
						return TemplateElement.Create(
							TemplateElementType.Literal, chars, _lineNumber);
					case '\n':
						ch = reader.Read();
						element = TemplateElement.Create(
							TemplateElementType.LiteralNL, chars, _lineNumber);
						_lineNumber++;
						return element;
					case '\r':
						reader.Read();

						ch = reader.Peek();
						if (ch == '\n')
						{
							reader.Read();
						}

						element = TemplateElement.Create(
							TemplateElementType.LiteralNL, chars, _lineNumber);
						_lineNumber++;
						return element;
						
					// An underscore followed by a line break consumes both and returns a plain
					// Literal, keeping the continuation. Otherwise the underscore is kept and the
					// literal ends here; for "a_b" this gives "a_" and "b", which AppendElements
					// joins again.
					case '_':
						bool newLine = false;
						reader.Read(); // past _

						ch = reader.Peek(); 
						if (ch > 0)
						{
							if (ch == '\n')
							{
								reader.Read();
								newLine = true;
							}
							else if (ch == '\r')
							{
								reader.Read();
								ch = reader.Peek();
							
								if (ch == '\n')
								{
									reader.Read();
								}
								newLine = true;
							}
							else
							{
								chars += '_';
							}
						}
						else	// last char in stream
						{
							chars += '_';
						}

						element = TemplateElement.Create(
							TemplateElementType.Literal, chars, _lineNumber);
						if (newLine)
						{
							_lineNumber++;
						}
						return element;

					// Consumes the peeked character and adds it to the literal.
					default:
						ch = reader.Read();
						chars += (char)ch;
						break;
				}
				ch = reader.Peek();
			}

			return TemplateElement.Create(
				TemplateElementType.Literal, chars, _lineNumber);
		}
		/// <summary>
		/// Only "=" after the marker makes an Eval: the rest of the line, trimmed. ReadLine also
		/// consumes the line break, so no LiteralNL follows and the count is advanced here. Without
		/// "=", the marker itself is returned as literal text and the rest of the line is parsed
		/// normally. Example: "''= Name" gives Eval "Name".
		/// </summary>
		private TemplateElement ParseSingleComment(TextReader reader, string chars)
		{
			TemplateElement element;

			int ch = reader.Peek();
			if (ch > 0)
			{
				switch ((char)ch)
				{
					case '=': // eval tag
						reader.Read();
						// The eval runs to the end of the line; at end of stream ReadLine returns
						// null, which gives an empty eval.
						chars = reader.ReadLine() ?? string.Empty;
						chars = chars.Trim();

						element = TemplateElement.Create(
							TemplateElementType.Eval, chars, _lineNumber);
						_lineNumber++;
						return element;
					default:
						return TemplateElement.Create(
							TemplateElementType.Literal, chars, _lineNumber);
				}
			}
			else
			{
				return TemplateElement.Create(
					TemplateElementType.Literal, chars, _lineNumber);
			}
		}
		private TemplateElement[] ParseMultiComment(TextReader reader)
		{
			ArrayList list = new ArrayList();
			
			int startingLine = _lineNumber;
			char[] chars = new char[]{'*','/'};
			string text = "";
			TemplateElement element;

			int ch = reader.Peek();
			switch((char)ch)
			{
				case '=':
					reader.Read();
					text = ReadChars(reader, chars);
					element = TemplateElement.Create(TemplateElementType.Eval, 
						text, startingLine);
					list.Add(element);
					break;
				default:
					element = TemplateElement.Create(TemplateElementType.Literal, 
						"/*", startingLine);
					list.Add(element);
					break;
			}

			return (TemplateElement[])list.ToArray(typeof(TemplateElement));
		}
		/// <summary>
		/// "&lt;%=" gives Eval and plain "&lt;%" gives Code, each holding the text before "%&gt;".
		/// A block with no "%&gt;" runs to the end of the stream.
		/// </summary>
		private TemplateElement ParseMinusPercent(TextReader reader)
		{
			char[] chars = new char[]{'%','>'};
			TemplateElement element;
			string text = "";
			// The element keeps the line it started on, as ReadChars advances _lineNumber.
			int startingLine = _lineNumber;

			int ch = reader.Peek();
			switch((char)ch)
			{
				case '=': // eval tag
					reader.Read();
					text = ReadChars(reader, chars);
					element = TemplateElement.Create(
						TemplateElementType.Eval, text, startingLine);
					break;
				
				default:
					text = ReadChars(reader, chars);
					element = TemplateElement.Create(
						TemplateElementType.Code, text, startingLine);
					break;
			}

			return element;
		}
		/// <summary>
		/// Returns the text before the two-character terminator and consumes the terminator. Line
		/// breaks stay in the text and are counted. If the stream ends first, everything read so
		/// far is returned.
		/// </summary>
		private string ReadChars(TextReader reader, char[] endChars)
		{
			string text = "";
			
			int ch = reader.Read();
			while (ch > 0)
			{
				if ((char)ch == endChars[0] && (char)reader.Peek() == endChars[1])
				{
					reader.Read();
					break;
				}
				if ((char)ch == '\n')
				{
					_lineNumber++;
				}
				else if ((char)ch == '\r')
				{
					// A lone CR stays as it is; CRLF adds the CR here and the LF below.
					if (reader.Peek() == '\n')
					{
						text +=	'\r';
						ch = reader.Read();
					}
					_lineNumber++;
				} 
				text += (char)ch;
				
				ch = reader.Read();
			}

			return text;
		}
		private void ReadNL(TextReader reader)
		{
			int ch = reader.Peek();
			if (ch == '\n')
			{
				reader.Read();
				_lineNumber++;
			}
			else if (ch == '\r')
			{
				reader.Read();

				ch = reader.Peek();
				if (ch == '\n')
				{
					reader.Read();
				}
				_lineNumber++;
			}
		}
	}
}

/*
 * Turns template text into the body of a string-returning method. The template is parsed into
 * elements, and each element becomes statements that write to a StringWriter held in a local named
 * output. The generated method first declares text and output, then emits the statements for each
 * element in template order, then stores output.ToString() in text, closes the writer and returns
 * text. Only Code, Eval, Literal and LiteralNL elements produce statements; the switch skips every
 * other element type.
 */
using System;
using System.CodeDom;
using ObraTor.AutoCode.CodeGeneration.Parser;
using System.IO;

namespace ObraTor.AutoCode.CodeGeneration
{
	public class MethodRenderBuilder : MethodBuilder
	{
		public MethodRenderBuilder(string name):base("string", name)
		{
		}

		public void BuildRenderStatements(string text)
		{
			// The reader wraps the string only for this parse and is closed once all statements
			// are built.
			StringReader reader = new StringReader(text);
			BuildRenderStatements(reader);
			reader.Close();
		}

		public void BuildRenderStatements(TextReader reader)
		{
			ParserEngine parserEngine = new ParserEngine();
			parserEngine.Load(reader);

			string varOutput = "output";
			string varText = "text";
			AddVariableDeclaration("string", varText);
			AddVariableCreation("System.IO.StringWriter", varOutput);

			foreach (TemplateElement item in parserEngine.TemplateElements)
			{
				switch (item.Type)
				{
					case TemplateElementType.Code:
						ProcessCodeHandler(item, this, varOutput);
						break;
					case TemplateElementType.Eval:
						ProcessEvalHandler(item, this, varOutput);
						break;
					case TemplateElementType.Literal:
						ProcessLiteralHandler(item, this, varOutput);
						break;
					case TemplateElementType.LiteralNL:
						ProcessLiteralHandler(item, this, varOutput);
						break;
				}
			}

			// These closing statements must come after the element statements so the returned
			// string holds everything written.
			AddAssignInvoke(varText, varOutput, "ToString");
			AddInvoke(varOutput, "Close");
			AddReturnStatement(varText);
		}

		private void ProcessCodeHandler(TemplateElement templateElement, MethodBuilder methodBuilder, string outputVar)
		{
			ProcessCodeHandler(templateElement, methodBuilder, outputVar, null);
		}

		private void ProcessCodeHandler(TemplateElement templateElement, MethodBuilder methodBuilder, string outputVar, string fileName)
		{
			// The cast assumes a Code element is a TemplateCode. Its lines are emitted as raw
			// snippets, so template code must already be valid in the target language.
			TemplateCode codeElement				= (TemplateCode)templateElement;
			int lineNumber							= templateElement.LineNumber;

			foreach (string codeLine in codeElement.Lines)
			{
				string line;

				// Removes exactly one leading whitespace character, e.g. "  x++;" becomes " x++;";
				// an empty line is kept as it is.
				if ((codeLine.Length > 0) && (char.IsWhiteSpace(codeLine[0])))
					line							= codeLine.Substring(1);
				else
					line							= codeLine;

				CodeStatement statement				= new CodeSnippetStatement(line);
				if (fileName != null)
					statement.LinePragma			= new CodeLinePragma(fileName, lineNumber);
				methodBuilder.Statements.Add(statement);

				lineNumber++;
			}
		}

		private void ProcessEvalHandler(TemplateElement templateElement, MethodBuilder methodBuilder, string outputVar)
		{
			ProcessEvalHandler(templateElement, methodBuilder, outputVar, null);
		}

		private void ProcessEvalHandler(TemplateElement templateElement, MethodBuilder methodBuilder, string outputVar, string fileName)
		{
			CodeExpression	varTarget			= new CodeVariableReferenceExpression(outputVar);
			// The element text is used as an identifier reference, so it is emitted verbatim as
			// the argument: text "item.Name" gives output.Write(item.Name).
			CodeExpression	varArgument			= new CodeVariableReferenceExpression(templateElement.Text);
			CodeExpression	codeInvoke			= new CodeMethodInvokeExpression(varTarget, "Write", varArgument);
			CodeStatement	evalStatement		= new CodeExpressionStatement(codeInvoke);
			if (fileName != null)
				evalStatement.LinePragma		= new CodeLinePragma(fileName, templateElement.LineNumber);
			methodBuilder.Statements.Add(evalStatement);
		}

		private void ProcessLiteralHandler(TemplateElement templateElement, MethodBuilder methodBuilder, string outputVar)
		{
			ProcessLiteralHandler(templateElement, methodBuilder, outputVar, null);
		}

		private void ProcessLiteralHandler(TemplateElement templateElement, MethodBuilder methodBuilder, string outputVar, string fileName)
		{
			CodeExpression varTarget			= new CodeVariableReferenceExpression(outputVar);
			CodeExpression varArgument			= new CodePrimitiveExpression(templateElement.Text);
			CodeExpression invokeExpression		= null;

			// Literal gives Write("text"). LiteralNL gives WriteLine("text") unless the text is
			// empty or only whitespace, in which case WriteLine() is emitted and the whitespace is
			// dropped.
			if (templateElement.Type == TemplateElementType.Literal)
				invokeExpression				= new CodeMethodInvokeExpression(varTarget, "Write", varArgument);
			else if (templateElement.Text.Trim() != "")
				invokeExpression				= new CodeMethodInvokeExpression(varTarget, "WriteLine", varArgument);
			else
				invokeExpression				= new CodeMethodInvokeExpression(varTarget, "WriteLine");

			CodeStatement	literalStatement	= new CodeExpressionStatement(invokeExpression);
			if ((fileName != null) && (templateElement.Text != String.Empty))
				literalStatement.LinePragma		= new CodeLinePragma(fileName, templateElement.LineNumber);
			methodBuilder.Statements.Add(literalStatement);
		}
	}
}

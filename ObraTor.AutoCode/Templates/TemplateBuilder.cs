/*
 * Turns one ElementCommand description into a CodeDom class named after the command plus "Command"
 * and deriving from CommandBase. Build runs a fixed sequence: it creates the class and optionally
 * adds namespace imports. It then adds fields and overriding properties, followed by the Execute,
 * Render, per-code, DoSmartFormat and DoSelection methods, and finally raw script members. Most
 * generated method bodies resolve a code element and a position through base-class calls, create
 * edit points there, and insert or format text. Any exception during the sequence is caught and
 * turned into error text, and the partly built CodeBuilder stays in place.
 */
namespace ObraTor.AutoCode.Templates
{
	using System;
	using System.CodeDom;
	using System.IO;
	using ObraTor.AutoCode.CodeGeneration;
	using ObraTor.AutoCode.Commands;

	/// <summary>
	/// Holds the command it builds from and, after Build, the resulting CodeBuilder. Building again
	/// replaces the previous CodeBuilder.
	/// </summary>
	public class TemplateBuilder
	{
		/// <summary>
		/// Null until Build runs. BuildClass creates it and every later step adds to it, so
		/// BuildClass must run first.
		/// </summary>
		private CodeBuilder _codeBuilder;
		private ElementCommand _elemCommand;
		/// <summary>
		/// Set only by a failed Build. HasErrors is derived from this field alone.
		/// </summary>
		private string _errorText;
		/// <summary>
		/// Full report with the command name, the message and the exception text. It is written
		/// only in the catch block.
		/// </summary>
		private string _errorTextEx;

		/// <summary>
		/// Only stores the command. No code is generated until Build is called.
		/// </summary>
		public TemplateBuilder(ElementCommand elementCommand)
		{
			_elemCommand = elementCommand;
		}

		public CodeBuilder CodeBuilder
		{
			get { return _codeBuilder; }
		}

		/// <summary>
		/// Same as Build(true), so namespace imports are included.
		/// </summary>
		public bool Build()
		{
			return Build(true);
		}

		/// <summary>
		/// Returns true when every step ran. On any exception it returns false and fills ErrorText
		/// and ErrorTextEx. Passing false leaves Imports empty.
		/// </summary>
		public bool Build(bool buildImports)
		{
			bool success = false;
			// Clears the previous short error so that a successful rebuild reports HasErrors as
			// false.
			_errorText = null;

			try
			{
				// Must come first, because it creates the CodeBuilder that all later steps write
				// into.
				BuildClass();
				if (buildImports)
				{
					BuildImports();
				}
				BuildFields();
				BuildProperties();

				BuildExecute();
				BuildRender();
				BuildCodes();
				BuildSmartFormat();
				BuildSelection();

				BuildScript();

				success = true;
			}
			catch (Exception e)
			{
				// For example, a message "Bad name" gives ErrorText "Bad name\r\n".
				_errorText = string.Format("{0}\r\n", e.Message);
				_errorTextEx = string.Format("Error building template '{0}'\r\n  {1}\r\n{2}", _elemCommand.Name, e.Message, e);
				success = false;
			}

			return success;
		}

		private void BuildClass()
		{
			// A command named "Wrap" yields a class named "WrapCommand".
			_codeBuilder = new CodeBuilder(_elemCommand.Name + "Command");
			_codeBuilder.BaseTypes.Add("CommandBase");
		}

		private void BuildImports()
		{
			// Namespaces that generated snippets and user code can use without qualification,
			// including the EnvDTE automation types the generated methods declare.
			_codeBuilder.Imports.Add(new CodeNamespaceImport("System"));
			_codeBuilder.Imports.Add(new CodeNamespaceImport("System.IO"));
			_codeBuilder.Imports.Add(new CodeNamespaceImport("System.Text"));
			_codeBuilder.Imports.Add(new CodeNamespaceImport("System.Collections"));
			_codeBuilder.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
			_codeBuilder.Imports.Add(new CodeNamespaceImport("System.Windows.Forms"));
			_codeBuilder.Imports.Add(new CodeNamespaceImport("EnvDTE"));
			_codeBuilder.Imports.Add(new CodeNamespaceImport("EnvDTE80"));
			_codeBuilder.Imports.Add(new CodeNamespaceImport("ObraTor.AutoCode.Commands"));
		}

		private void BuildFields()
		{
			// Class fields shared by generated methods. Render<Id> assigns them without declaring
			// locals.
			_codeBuilder.AddField("CodeElement", "codeElement");
			_codeBuilder.AddField("TextPoint", "codePoint");

			// Each code Id becomes a CustomCodeElement field name, so Ids must be valid, distinct
			// C# identifiers. Render<Id> later stores the inserted block in this field.
			foreach (Code code in _elemCommand.CommandCode.Codes)
			{
				_codeBuilder.AddField("CustomCodeElement", code.Id);
			}
		}

		private void BuildProperties()
		{
			// Name and Shortcut are always emitted. Every other property is emitted only when its
			// test below passes, and each one is a public override built from the command's value.
			CodeMemberProperty prop = null;

			prop = _codeBuilder.AddProperty("string", "Name", _elemCommand.Name, true);
			prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;

			// Priority is left out when it equals 100. A priority of 50 emits an override built
			// from 50.
			if (_elemCommand.Priority != 100)
			{
				prop = _codeBuilder.AddProperty("int", "Priority", _elemCommand.Priority, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			prop = _codeBuilder.AddProperty("string", "Shortcut", _elemCommand.CommandBehavior.CommandLine.Shortcut, true);
			prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;

			if (_elemCommand.CommandBehavior.CommandLine.ShortcutIsFirst)
			{
				prop = _codeBuilder.AddProperty("bool", "ShortcutIsFirst", _elemCommand.CommandBehavior.CommandLine.ShortcutIsFirst, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			if (_elemCommand.CommandBehavior.CommandLine.Delimiter != " ")
			{
				prop = _codeBuilder.AddProperty("string", "Delimiter", _elemCommand.CommandBehavior.CommandLine.Delimiter, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			// Emitted only when Required is false, so this override always carries false.
			if (!_elemCommand.CommandBehavior.ActiveDocument.Required)
			{
				prop = _codeBuilder.AddProperty("bool", "RequiresDocument", _elemCommand.CommandBehavior.ActiveDocument.Required, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			// Left out when the extensions are "*". Any other value, such as ".cs", is emitted.
			if (_elemCommand.CommandBehavior.ActiveDocument.Extensions != "*")
			{
				prop = _codeBuilder.AddProperty("string", "SupportedExtensions", _elemCommand.CommandBehavior.ActiveDocument.Extensions, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			if (_elemCommand.CommandBehavior.ActiveDocument.RequiresSelection)
			{
				prop = _codeBuilder.AddProperty("bool", "RequiresSelection", _elemCommand.CommandBehavior.ActiveDocument.RequiresSelection, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			if (_elemCommand.CommandBehavior.Execution.Debug)
			{
				prop = _codeBuilder.AddProperty("bool", "Debug", _elemCommand.CommandBehavior.Execution.Debug, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			// A timeout of zero or less emits nothing.
			if (_elemCommand.CommandBehavior.Execution.Timeout > 0)
			{
				prop = _codeBuilder.AddProperty("int", "Timeout", _elemCommand.CommandBehavior.Execution.Timeout, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			// Each descriptive text from here on is emitted only when it is non-null and
			// non-empty.
			if (!string.IsNullOrEmpty(_elemCommand.CommandInfo.LanguageCategory))
			{
				prop = _codeBuilder.AddProperty("string", "LanguageCategory", _elemCommand.CommandInfo.LanguageCategory, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			if (!string.IsNullOrEmpty(_elemCommand.CommandInfo.Category))
			{
				prop = _codeBuilder.AddProperty("string", "Category", _elemCommand.CommandInfo.Category, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			if (!string.IsNullOrEmpty(_elemCommand.CommandInfo.Description))
			{
				prop = _codeBuilder.AddProperty("string", "Description", _elemCommand.CommandInfo.Description, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			if (!string.IsNullOrEmpty(_elemCommand.CommandInfo.Usage))
			{
				prop = _codeBuilder.AddProperty("string", "Usage", _elemCommand.CommandInfo.Usage, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			if (!string.IsNullOrEmpty(_elemCommand.CommandInfo.Author))
			{
				prop = _codeBuilder.AddProperty("string", "Author", _elemCommand.CommandInfo.Author, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}

			if (!string.IsNullOrEmpty(_elemCommand.CommandInfo.HelpUrl))
			{
				prop = _codeBuilder.AddProperty("string", "HelpUrl", _elemCommand.CommandInfo.HelpUrl, true);
				prop.Attributes = MemberAttributes.Override | MemberAttributes.Public;
			}
		}

		/// <summary>
		/// Produces the Execute(string commandArgs) override only when the command supplies Execute
		/// code. Otherwise no Execute override is generated.
		/// </summary>
		private void BuildExecute()
		{
			if (_elemCommand.CommandCode.Execute != null)
			{
				MethodBuilder meth = new MethodBuilder("Execute");
				meth.AddParameter("string", "commandArgs");
				meth.Attributes = MemberAttributes.Override | MemberAttributes.Public;

				// Each non-blank line becomes its own snippet statement, indented by two spaces.
				// Whitespace-only lines are dropped, and the text itself is copied unchecked.
				StringReader reader = new StringReader(_elemCommand.CommandCode.Execute.Data);

				string line = reader.ReadLine();
				while (line != null)
				{
					if (line.Trim() != string.Empty)
					{
						meth.Statements.Add(new CodeSnippetStatement("  " + line));
					}
				
					line = reader.ReadLine();
				}

				reader.Close();

				_codeBuilder.AddMethod(meth);
			}
		}

		/// <summary>
		/// Render is always generated as a protected override. Its body is either the command's own
		/// Render code or, when none is given, calls to each Render&lt;Id&gt;.
		/// </summary>
		private void BuildRender()
		{
			MethodBuilder meth = new MethodBuilder("Render");
			meth.Attributes = MemberAttributes.Override | MemberAttributes.Family;

			if (_elemCommand.CommandCode.Render == null)
			{
				// With codes A and B and no Render code, the body is this.RenderA(this.Arguments)
				// followed by this.RenderB(this.Arguments), in the order of Codes.
				foreach (Code code in _elemCommand.CommandCode.Codes)
				{
					CodeExpression refCode = new CodeThisReferenceExpression();
					CodeExpression refArgs = new CodePropertyReferenceExpression(refCode, "Arguments");

					meth.AddThisInvoke("Render" + code.Id, refArgs);
				}
			}
			else
			{
				StringReader reader = new StringReader(_elemCommand.CommandCode.Render.Data);

				string line = reader.ReadLine();
				while (line != null)
				{
					if (line.Trim() != string.Empty)
					{
						meth.Statements.Add(new CodeSnippetStatement("  " + line));
					}

					line = reader.ReadLine();
				}

				reader.Close();
			}

			_codeBuilder.AddMethod(meth);
		}

		/// <summary>
		/// All Render&lt;Id&gt; methods are added first, then all Build&lt;Id&gt; methods made from
		/// each code's Data.
		/// </summary>
		private void BuildCodes()
		{
			foreach (Code code in _elemCommand.CommandCode.Codes)
			{
				BuildCode(code);
			}

			foreach (Code code in _elemCommand.CommandCode.Codes)
			{
				_codeBuilder.AddRenderMethod("Build" + code.Id, code.Data);
			}
		}

		/// <summary>
		/// Generates Render&lt;Id&gt;(params string[] args). The generated method locates a
		/// position, builds text with Build&lt;Id&gt;, inserts that text and records the inserted
		/// range in the field named by the Id.
		/// </summary>
		public void BuildCode(Code code)
		{
			CodeExpression refArg = null;
			CodeExpression refArg2 = null;
			CodeExpression refArg3 = null;

			MethodBuilder meth = new MethodBuilder("Render" + code.Id);
			meth.AddParamArray("string[]", "args");
			meth.AddVariableDeclaration("EditPoint", "startPoint");
			meth.AddVariableDeclaration("EditPoint", "endPoint");
			meth.AddVariableDeclaration("string", "text");

			// Enum.IsDefined with a string matches a member name exactly, case included. A name in
			// vsCMElement takes precedence over one in CodeElementTypes. Any other text is handed
			// to AddAssign unchanged as the value for codeElement.
			if (Enum.IsDefined(typeof(EnvDTE.vsCMElement), code.CodeElement))
			{
				refArg = new CodeSnippetExpression("vsCMElement." + code.CodeElement);
				meth.AddAssignBaseInvoke("codeElement", "GetCodeElement", refArg);
			}
			else if (Enum.IsDefined(typeof(CodeElementTypes), code.CodeElement))
			{
				refArg = new CodeSnippetExpression("CodeElementTypes." + code.CodeElement);
				meth.AddAssignBaseInvoke("codeElement", "GetCodeElement", refArg);
			}
			else
			{
				meth.AddAssign("codeElement", code.CodeElement);
			}

			refArg = new CodeVariableReferenceExpression("codeElement");
			// The position name is pasted after "CodePositions." without any check, so a wrong
			// name only surfaces when the generated class is compiled.
			refArg2 = new CodeSnippetExpression("CodePositions." + code.CodePoint);
			meth.AddAssignBaseInvoke("codePoint", "GetCodePoint", refArg, refArg2);

			// startPoint is taken before insertion, so it marks where the new block begins.
			meth.AddAssignInvoke("startPoint", "codePoint", "CreateEditPoint");

			refArg = new CodeVariableReferenceExpression("args");
			// args is passed straight through, so Build<Id> sees the same arguments that
			// Render<Id> received.
			meth.AddAssignThisInvoke("text", "Build" + code.Id, refArg);

			// SmartFormat selects InsertBlock, otherwise InsertBlockNoFormat. Either result
			// becomes endPoint, the end of the inserted text.
			if (code.SmartFormat)
			{
				refArg = new CodeVariableReferenceExpression("codePoint");
				refArg2 = new CodeVariableReferenceExpression("text");
				meth.AddAssignBaseInvoke("endPoint", "InsertBlock", refArg, refArg2);
			}
			else
			{
				refArg = new CodeVariableReferenceExpression("codePoint");
				refArg2 = new CodeVariableReferenceExpression("text");
				meth.AddAssignBaseInvoke("endPoint", "InsertBlockNoFormat", refArg, refArg2);
			}

			refArg = new CodePrimitiveExpression(code.Id);
			refArg2 = new CodeVariableReferenceExpression("startPoint");
			refArg3 = new CodeVariableReferenceExpression("endPoint");
			// For Id "Header" this emits this.Header = new CustomCodeElement("Header", startPoint,
			// endPoint).
			meth.AddAssignThisCreate(code.Id, "CustomCodeElement", refArg, refArg2, refArg3);

			_codeBuilder.AddMethod(meth);
		}

		/// <summary>
		/// Generates DoSelection only when the command has a Selection. The generated method moves
		/// the selection to the resolved point, optionally selects a pattern built from the
		/// arguments, and optionally clears the selected text.
		/// </summary>
		public void BuildSelection()
		{
			ElementSelection selection = _elemCommand.CommandCode.Selection;
			if (selection != null)
			{
				CodeExpression refArg = null;
				CodeExpression refArg2 = null;

				MethodBuilder meth = new MethodBuilder("DoSelection");
				meth.Attributes = MemberAttributes.Override | MemberAttributes.Family;
				// Declared here as locals, so they shadow the class fields of the same names.
				meth.AddVariableDeclaration("CodeElement", "codeElement");
				meth.AddVariableDeclaration("TextPoint", "codePoint");
				// text is declared only when a pattern will be built.
				if (selection.SelectText != null)
				{
					meth.AddVariableDeclaration("string", "text");
				}

				if (Enum.IsDefined(typeof(EnvDTE.vsCMElement), selection.CodeElement))
				{
					refArg = new CodeSnippetExpression("vsCMElement." + selection.CodeElement);
					meth.AddAssignBaseInvoke("codeElement", "GetCodeElement", refArg);
				}
				else if (Enum.IsDefined(typeof(CodeElementTypes), selection.CodeElement))
				{
					refArg = new CodeSnippetExpression("CodeElementTypes." + selection.CodeElement);
					meth.AddAssignBaseInvoke("codeElement", "GetCodeElement", refArg);
				}
				else
				{
					meth.AddAssign("codeElement", selection.CodeElement);
				}

				refArg = new CodeVariableReferenceExpression("codeElement");
				refArg2 = new CodeSnippetExpression("CodePositions." + selection.CodePoint);
				meth.AddAssignBaseInvoke("codePoint", "GetCodePoint", refArg, refArg2);

				refArg = new CodeVariableReferenceExpression("codePoint");
				// The false argument makes MoveToPoint move the caret without extending the
				// selection.
				refArg2 = new CodePrimitiveExpression(false);
				meth.AddBaseInvoke("Selection", "MoveToPoint", refArg, refArg2);

				if (selection.SelectText != null)
				{
					refArg = new CodeThisReferenceExpression();
					refArg2 = new CodePropertyReferenceExpression(refArg, "Arguments");
					meth.AddAssignThisInvoke("text", "BuildSelectionPattern", refArg2);

					refArg = new CodeVariableReferenceExpression("codePoint");
					refArg2 = new CodeVariableReferenceExpression("text");
					meth.AddBaseInvoke("SelectPattern", refArg, refArg2);
				}

				// Runs after any pattern selection, so it clears the text that was just selected.
				if (selection.ClearSelection)
				{
					meth.AddBaseAssign("Selection", "Text", string.Empty);
				}

				_codeBuilder.AddMethod(meth);

				// BuildSelectionPattern is added only together with the call to it, and after
				// DoSelection itself.
				if (selection.SelectText != null)
				{
					_codeBuilder.AddRenderMethod("BuildSelectionPattern", _elemCommand.CommandCode.Selection.SelectText);
				}
			}
		}

		/// <summary>
		/// Generates DoSmartFormat only when the command has a SmartFormat section. The generated
		/// method resolves a start point and an end point the same way Render&lt;Id&gt; does, then
		/// formats the text between them.
		/// </summary>
		private void BuildSmartFormat()
		{
			ElementSmartFormat smartFormat = _elemCommand.CommandCode.SmartFormat;
			if (smartFormat != null)
			{
				CodeExpression refArg = null;
				CodeExpression refArg2 = null;

				MethodBuilder meth = new MethodBuilder("DoSmartFormat");
				meth.Attributes = MemberAttributes.Override | MemberAttributes.Family;
				meth.AddVariableDeclaration("CodeElement", "codeElement");
				meth.AddVariableDeclaration("TextPoint", "codePoint");
				meth.AddVariableDeclaration("EditPoint", "startPoint");
				meth.AddVariableDeclaration("EditPoint", "endPoint");

				if (Enum.IsDefined(typeof(EnvDTE.vsCMElement), smartFormat.Start.CodeElement))
				{
					refArg = new CodeSnippetExpression("vsCMElement." + smartFormat.Start.CodeElement);
					meth.AddAssignBaseInvoke("codeElement", "GetCodeElement", refArg);
				}
				else if (Enum.IsDefined(typeof(CodeElementTypes), smartFormat.Start.CodeElement))
				{
					refArg = new CodeSnippetExpression("CodeElementTypes." + smartFormat.Start.CodeElement);
					meth.AddAssignBaseInvoke("codeElement", "GetCodeElement", refArg);
				}
				else
				{
					meth.AddAssign("codeElement", smartFormat.Start.CodeElement);
				}

				refArg = new CodeVariableReferenceExpression("codeElement");
				refArg2 = new CodeSnippetExpression("CodePositions." + smartFormat.Start.CodePoint);
				meth.AddAssignBaseInvoke("codePoint", "GetCodePoint", refArg, refArg2);
				
				meth.AddAssignInvoke("startPoint", "codePoint", "CreateEditPoint");

				// codeElement and codePoint can be reused for the end because startPoint has
				// already been taken from the start position.
				if (Enum.IsDefined(typeof(EnvDTE.vsCMElement), smartFormat.End.CodeElement))
				{
					refArg = new CodeSnippetExpression("vsCMElement." + smartFormat.End.CodeElement);
					meth.AddAssignBaseInvoke("codeElement", "GetCodeElement", refArg);
				}
				else if (Enum.IsDefined(typeof(CodeElementTypes), smartFormat.End.CodeElement))
				{
					refArg = new CodeSnippetExpression("CodeElementTypes." + smartFormat.End.CodeElement);
					meth.AddAssignBaseInvoke("codeElement", "GetCodeElement", refArg);
				}
				else
				{
					meth.AddAssign("codeElement", smartFormat.End.CodeElement);
				}

				refArg = new CodeVariableReferenceExpression("codeElement");
				refArg2 = new CodeSnippetExpression("CodePositions." + smartFormat.End.CodePoint);
				meth.AddAssignBaseInvoke("codePoint", "GetCodePoint", refArg, refArg2);
				
				meth.AddAssignInvoke("endPoint", "codePoint", "CreateEditPoint");

				refArg = new CodeVariableReferenceExpression("endPoint");
				// Generated call startPoint.SmartFormat(endPoint), which formats the range between
				// the two edit points.
				meth.AddInvoke("startPoint", "SmartFormat", refArg);

				_codeBuilder.AddMethod(meth);
			}
		}

		/// <summary>
		/// Adds the command's script as class members. Each non-blank line becomes a separate
		/// snippet member indented by two spaces. Members are written in order, so a member
		/// spanning several lines is reassembled only by that order.
		/// </summary>
		private void BuildScript()
		{
			if (_elemCommand.CommandCode.Script != null)
			{
				StringReader reader = new StringReader(_elemCommand.CommandCode.Script.Data);

				string line = reader.ReadLine();
				while (line != null)
				{
					if (line.Trim() != string.Empty)
					{
						_codeBuilder.Members.Add(new CodeSnippetTypeMember("  " + line));
					}

					line = reader.ReadLine();
				}

				reader.Close();
			}
		}

		/// <summary>
		/// True only after a failed Build, since only the catch block leaves _errorText non-empty.
		/// </summary>
		public bool HasErrors
		{
			get { return !string.IsNullOrEmpty(_errorText); }
		}

		public string ErrorText
		{
			get { return _errorText; }
		}

		public string ErrorTextEx
		{
			get { return _errorTextEx; }
		}
	}

	/// <summary>
	/// Sixteen named positions, in start/end pairs, for selection, element, document, body, fields,
	/// attributes, whole and header.
	/// </summary>
	public enum CodePoints
	{
		StartOfSelection,
		EndOfSelection,
		StartOfElement,
		EndOfElement,
		StartOfDocument,
		EndOfDocument,
		StartOfBody,
		EndOfBody,
		StartOfFields,
		EndOfFields,
		StartOfAttributes,
		EndOfAttributes,
		StartOfWhole,
		EndOfWhole,
		StartOfHeader,
		EndOfHeader
	}
}

/*
 * Base class for editor commands that generate or rewrite text in the active document. The host
 * calls Initialize once with the DTE objects, then for each invocation calls SetContext, then
 * QueryHandle to decide whether the command applies, then Execute. Execute runs the subclass's
 * Render inside one undo context, after clearing the typed line when the command came from the
 * editor, and then runs the DoSmartFormat and DoSelection hooks. Render implementations use the
 * insertion, selection and code-model helpers, which read the live active document through DTE,
 * while QueryHandle and the argument properties read the snapshot held by the context. Arguments
 * are parsed lazily from the current line and cached until the next SetContext.
 */
using System;
using System.Collections.Generic;
using EnvDTE;

namespace ObraTor.AutoCode.Commands
{
	/// <summary>
	/// Named insertion points that GetCodePoint resolves against a code element; the Selection and
	/// Document values map to the plain start and end points, as used for a CustomCodeElement built
	/// over those ranges.
	/// </summary>
	public enum CodePositions { StartOfSelection, EndOfSelection, StartOfElement, EndOfElement,
								StartOfDocument, EndOfDocument, StartOfBody, EndOfBody, 
								StartOfFields, EndOfFields, StartOfAttributes, EndOfAttributes,
								StartOfWhole, EndOfWhole, StartOfHeader, EndOfHeader }
	
	public abstract class CommandBase : ICommand
	{
		/// <summary>
		/// Value returned by Description, Usage and Author when a subclass does not override them.
		/// </summary>
		private const string UNDEFINED_VALUE = "<undefined>";
		
		/// <summary>
		/// Created in the constructor and only written afterwards by Execute when an exception is
		/// caught, so the host reads the same object after every run.
		/// </summary>
		private ICommandResponse _response = null;
		
		// These properties are defined when the command is initialized. They don't change.
		private EnvDTE80.DTE2 _dte = null;
		private EnvDTE.AddIn _instance = null;
		private EnvDTE.OutputWindowPane _outputWindow = null;
		
		// These properties are defined when the command is evaluated for execution. They are provided by the command context
		private ICommandCatalog _commandCatalog = null;
		/// <summary>
		/// Taken from the context in SetContext; it is the same dictionary object the context
		/// holds, so entries added through CommonData are seen by anyone else holding that
		/// dictionary.
		/// </summary>
		private Dictionary<string, object> _commonData = null;
		
		/// <summary>Current command context</summary>
		private ICommandContext _context;
		
		/// <summary>The arguments expression text from command line</summary>
		private string _argumentsText;
		
        /// <summary>The array of argument words from command line</summary>
        private string[] _arguments;
        
        public abstract string Name { get; }
        
		#region AutoCode members
		
		/// <summary>
		/// Does the command's actual work; Execute calls it inside the open undo context, after the
		/// shortcut line has been cleared when the command was typed in the editor, and turns any
		/// exception it throws into Response errors.
		/// </summary>
		protected abstract void Render();
		
		#region Snippet methods
		
		/// <summary>
		/// Inserts at the caret without formatting and returns the edit point, which Insert has
		/// moved to the end of the new text.
		/// </summary>
		protected EditPoint InsertText(string text)
		{
			return InsertText((TextPoint)Selection.ActivePoint, text);
		}
		
		protected EditPoint InsertText(TextPoint tp, string text)
		{
			EditPoint ep = tp.CreateEditPoint();
			ep.Insert(text);
			return ep;
		}
		
		protected EditPoint InsertBlock(string text)
		{
			return InsertBlock((TextPoint)Selection.ActivePoint, text);
		}

		/// <summary>
		/// The text goes in through ep2, and SmartFormat is then applied from ep, created at the
		/// original position, to ep2, so only the inserted block is reformatted; the returned point
		/// lies after the text.
		/// </summary>
		protected EditPoint InsertBlock(TextPoint tp, string text)
		{
			EditPoint ep = tp.CreateEditPoint();
			EditPoint ep2 = tp.CreateEditPoint();
			ep2.Insert(text);
			ep.SmartFormat(ep2);
			return ep2;
		}

		/// <summary>
		/// Same as InsertText at a given point, for callers that must not have the text
		/// reformatted.
		/// </summary>
		protected EditPoint InsertBlockNoFormat(TextPoint tp, string text)
		{
			EditPoint ep = tp.CreateEditPoint();
			ep.Insert(text);
			return ep;
		}
		
		/// <summary>
		/// Selects the first whole-word, case-sensitive match of pattern at or after point, such as
		/// a placeholder left in inserted text; an empty pattern or no match leaves the selection
		/// as it was. FindPattern reports the end of the match in outPoint, so the caret is moved
		/// there and CharLeft with extend set pulls the selection back over the match.
		/// </summary>
		protected void SelectPattern(TextPoint point, string pattern)
		{
			if (!string.IsNullOrEmpty(pattern))
			{
				EditPoint outPoint = null;
				TextRanges textRanges = null;
				// When an EditPoint is passed, that object itself is searched from and can be
				// moved by the find; any other TextPoint gets a new edit point.
				EditPoint ep = point as EditPoint; 
				
				if (ep == null) 
					ep = point.CreateEditPoint();
					
				if (ep.FindPattern(pattern, (int)(vsFindOptions.vsFindOptionsMatchWholeWord | vsFindOptions.vsFindOptionsMatchCase), ref outPoint, ref textRanges))
				{
					Selection.MoveToPoint(outPoint);
					Selection.CharLeft(true, GetEditableLength(pattern));
				}
			}
		}
		
		/// <summary>
		/// Counts each CRLF pair as one character, the way the caret steps over a line break; for
		/// example "a\r\nb" gives 3, not 4.
		/// </summary>
		private int GetEditableLength(string text)
		{
			return text.Replace("\r\n", "\n").Length;
		}
		
		/// <summary>
		/// Opens a named undo context so that one undo reverts everything Render changed; it must
		/// be paired with EndUndo, which Execute does in its finally block.
		/// </summary>
		protected void BeginUndo()
		{
			DTE.UndoContext.Open("AutoCode", false);
		}
		
		protected void EndUndo()
		{
			DTE.UndoContext.Close();
		}
		
		
		/// <summary>
		/// Empties the caret's line but keeps its line break, applying autoformat; Execute uses it
		/// to remove the typed shortcut and arguments before Render writes the replacement.
		/// </summary>
		protected void ClearCurrentLine()
		{
			TextPoint tp = Selection.ActivePoint;
			EditPoint startPoint = tp.CreateEditPoint();
			EditPoint endPoint = tp.CreateEditPoint();
			startPoint.StartOfLine();
			endPoint.EndOfLine();
			startPoint.ReplaceText(endPoint, string.Empty, (int)vsEPReplaceTextOptions.vsEPReplaceTextAutoformat);
		}
		#endregion
		
		/// <summary>
		/// Prefixes the camelCase form, so "UserName" becomes "_userName".
		/// </summary>
		protected string ToUnderscore(string str)
		{
			return string.Format("_{0}", ToCamelCase(str));
		}
		
		/// <summary>
		/// Convert string to camelCase
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		protected string ToCamelCase(string str)
		{
			// Only the first character changes case and the rest is kept, so "URLPath" becomes
			// "uRLPath" and "" stays "". A null string throws at str.Length.
			string ret = string.Empty;
			
			if (str.Length > 0)
			{
				if (str.Length > 1)
				{
					ret = char.ToLower(str[0]) + str.Substring(1);
				}
				else
				{
					ret = str.ToLower();
				}
			}
			
			return ret;
		}
		
		/// <summary>
		/// Convert string to PascalCase
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		protected string ToPascalCase(string str)
		{
			// As in ToCamelCase, only the first character changes: "userName" becomes "UserName",
			// and a one-character string is simply upper-cased.
			string ret = string.Empty;
			
			if (str.Length > 0)
			{
				if (str.Length > 1)
				{
					ret = char.ToUpper(str[0]) + str.Substring(1);
				}
				else
				{
					ret = str.ToUpper();
				}
			}
		
			return ret;
		}
		
		#endregion
		
		#region Command metadata
		
		public virtual int Priority
		{
			get { return 100; }
		}
		
		public virtual string Description
		{
			get { return UNDEFINED_VALUE; }
		}
		public virtual string Usage
		{
			get { return UNDEFINED_VALUE; }
		}
		
		public virtual string LanguageCategory
		{
			get { return "Common"; }
		}
		
		public virtual string Category
		{
			get { return "Misc"; }
		}
		
		public virtual string HelpUrl
		{
			get { return string.Empty; }
		}
		
		public virtual string Author
		{
			get { return UNDEFINED_VALUE; }
		}
		
		/// <summary>
		/// Time in minutes until command will expire in the autocomplete dialog.
		/// </summary>
		/// <value>0 for no timeout</value>
		public virtual int Timeout
		{
			get { return 0; }
		}
		
		public virtual bool Debug
		{
			get { return false; }
		}
		
		/// <summary>
		/// The base class has no compilation step, so it reports success.
		/// </summary>
		public virtual bool EnsureCompiled()
		{
			return true;
		}
				
		/// <summary>
		/// Derived from ErrorText, so a subclass that returns non-empty ErrorText makes HasErrors
		/// true without overriding this property.
		/// </summary>
		public virtual bool HasErrors
		{
			get { return !string.IsNullOrEmpty(this.ErrorText); }
		}
		
		public virtual string ErrorText
		{
			get { return string.Empty; }
		}
		
		public virtual string ErrorTextEx
		{
			get { return string.Empty; }
		}
		
		public virtual string SourceCode
		{
			get { return "Source code not available."; }
		}
		
		#endregion
		
		public ICommandResponse Response
		{
			get { return _response; }
		}
		
		/// <summary>
		/// The response starts in CommandResponse's default state: Handled is true and there are no
		/// errors.
		/// </summary>
		public CommandBase()
		{
			_response = new CommandResponse();
		}
		
		#region State methods
		
		/// <summary>
		/// The checks run in order and the first failure returns false: the shortcut must match the
		/// first or last word of the line, a document must exist if RequiresDocument is set, a
		/// non-empty selection if RequiresSelection is set, and DocumentExtension must fit
		/// SupportedExtensions. All of them read the context, so SetContext has to come first.
		/// </summary>
		public virtual bool QueryHandle()
		{
			if (!MatchShortcut())
			{
				return false;
			}
			
			if (RequiresDocument && CurrentDocument == null)
			{
				return false;
			}
			
			if (RequiresSelection)
			{
				if (CurrentSelection == null || String.IsNullOrEmpty(CurrentSelection.Text))
				{
					return false;
				}
			}
			
			// "*" accepts any document, and also no document at all when RequiresDocument is
			// false, since the extension is then empty and is never compared.
			if (SupportedExtensions == "*")
			{
				return true;
			}
			else
			{
				// The list is split on semicolons, and each entry is trimmed and compared
				// case-insensitively with the extension including its dot; ".cs; .vb" matches
				// "Form1.VB" because the context already lower-cased it to ".vb".
				foreach(string ext in SupportedExtensions.Split(';'))
				{
					if (String.Compare(DocumentExtension, ext.Trim(), true) == 0)
					{
						return true;
					}
				}
			}
				
			return false;
		}
		
		/// <summary>
		/// Exceptions thrown while clearing the line, in Render or in either hook are caught and
		/// copied into Response with Handled set to true, rather than reaching the host; the
		/// finally block closes the undo context in every case.
		/// </summary>
		public virtual void Execute(string commandArgs)
		{
			try
			{
				BeginUndo();
				
				// When the command was run from the editor line rather than given a command line,
				// that line is cleared first, so Render's output takes its place.
				if (!IsInvokedFromInput)
				{
					ClearCurrentLine();
				}
				
				Render();
				DoSmartFormat();
				DoSelection();
			}
			catch (Exception ex)
			{
				Response.Handled = true;
				Response.ErrorText = ex.Message;
				Response.ErrorTextEx = ex.ToString();
			}
			finally
			{
				EndUndo();
			}
		}
		
		/// <summary>
		/// Empty hook that runs after Render, for subclasses that reformat what they inserted.
		/// </summary>
		protected virtual void DoSmartFormat()
		{
		}
		
		/// <summary>
		/// Empty hook that runs last, for subclasses to place the caret or selection, for example
		/// with SelectPattern.
		/// </summary>
		protected virtual void DoSelection()
		{
		}
		
		#endregion
		
		/// <summary>
		/// Stores the host objects once; the DTE-based helpers below fail with a null reference
		/// until this has run.
		/// </summary>
		void ICommand.Initialize(EnvDTE80.DTE2 dte, EnvDTE.AddIn instance, EnvDTE.OutputWindowPane outputWindow)
		{
			_dte = dte;
			_instance = instance;
			_outputWindow = outputWindow;
		}
		
		public EnvDTE80.DTE2 DTE
		{
			get { return _dte; }
		}
		
		public EnvDTE.AddIn Instance
		{
			get { return _instance; }
		}
		
		public EnvDTE.OutputWindowPane OutputWindow
		{
			get { return _outputWindow; }
		}
		
		/// <summary>
		/// ActiveWindow, ActiveDocument and Selection are read live from DTE on each call, unlike
		/// the Current* properties, which return what the context captured.
		/// </summary>
		protected EnvDTE.Window ActiveWindow
		{
			get { return DTE.ActiveWindow; }
		}
		
		protected EnvDTE.Document ActiveDocument
		{
			get { return DTE.ActiveDocument; }
		}
		
		protected EnvDTE.TextSelection Selection
		{
			get { return (EnvDTE.TextSelection)ActiveDocument.Selection; }
		}
		
		#region ICommandRuntimeRunner
		
		// Receive the command context from the runtime runner class
		void ICommand.SetContext(ICommandContext context)
		{
			_context = context;
			
			_commandCatalog = context.CommandCatalog;
			_commonData = _context.CommonData;
		
			// Clears the cached arguments, so ArgumentsText and Arguments are recomputed from the
			// new context's line.
			_argumentsText = null;
			_arguments = null;
		}
		protected EnvDTE.Window CurrentWindow
		{
			get { return _context.CurrentWindow; }
    	}
    	
    	protected EnvDTE.Document CurrentDocument
    	{
    		get { return _context.CurrentDocument; }
    	}
    	
    	protected EnvDTE.TextSelection CurrentSelection
    	{
    		get { return _context.CurrentSelection; }
    	}
    	
    	public ICommandCatalog Catalog
    	{
    		get { return _commandCatalog; }
    	}
    	
    	public Dictionary<string, object> CommonData
    	{
    		get { return _commonData; }
    	}
    	        
    	protected string DocumentExtension
        {
        	get { return _context.DocumentExtension; }
        }
        
        protected string CurrentLineText
    	{
    		get { return _context.CurrentLineText; }
    	}
    	
        protected string FirstWord
    	{
    		get { return _context.FirstWord; }
    	}
    	
    	protected string LastWord
    	{
    		get { return _context.LastWord; }
    	}

    	protected bool IsInvokedFromInput
    	{
    		get { return _context.IsInvokedFromInput; }
    	}
		    	
		/// <summary>The arguments expression text</summary>
    	protected string ArgumentsText
    	{
            get
            {
            	if (_argumentsText == null)
            	{
	            	// With the shortcut first, everything after it plus one separator character is
	            	// taken: "  prop int Name" trims to "prop int Name", and with Shortcut "prop"
	            	// gives "int Name". A line no longer than the shortcut gives "".
	            	if (ShortcutIsFirst)
	            	{
	            		string text = CurrentLineText.TrimStart();
	            		if (text.Length > Shortcut.Length)
	            		{
	            			_argumentsText = text.Substring(Shortcut.Length + 1);
	            		}
	            		else
	            		{
	            			_argumentsText = string.Empty;
	            		}
	            	}
	            	else
	            	{
	            		// With the shortcut last, the text before its last occurrence, minus the
	            		// one character in front of it, is taken: "int Name prop" gives index 9
	            		// and "int Name". The line is not trimmed here, so leading indentation
	            		// stays. An index of 0 or -1 (word at the start or not found) gives "".
	            		int index = CurrentLineText.LastIndexOf(LastWord);
	            		if (index > 0)
	            		{
	            			_argumentsText = CurrentLineText.Substring(0, index - 1);
	            		}
	            		else
	            		{
	            			_argumentsText = string.Empty;
	            		}
	            	}
            	}
            	
            	return _argumentsText;
            }
        }
        
		/// <summary>Array of argument words</summary>    	
    	protected string[] Arguments
        {
            get
            {
            	if (_arguments == null)
            	{
	            	// Whitespace-only argument text gives an empty array, not an array holding one
	            	// empty string. Reading ArgumentsText in this condition fills _argumentsText,
	            	// which the next line uses directly.
	            	if (ArgumentsText.Trim() != string.Empty)
	            	{
	            		// Delimiter is swapped for '\0' so a delimiter longer than one character
	            		// can be split with Split(char). Repeated delimiters produce empty
	            		// entries.
	            		// ArgumentsText itself stays as typed.
	            		_arguments = _argumentsText.Trim().Replace(Delimiter, '\0'.ToString()).Split('\0');
	            	}
	            	else
	            	{
	            		_arguments = new string[] {};
	            	}
            	}
            	
            	return _arguments;
            }
        }
        
        protected CodeElement GetCodeElement()
		{
			return GetCodeElement(Selection.ActivePoint);
		}
		
		protected CodeElement GetCodeElement(TextPoint point)
		{
			return GetCodeElement(point, CodeElementTypes.AnyElement);
		}
		
		protected CodeElement GetCodeElement(vsCMElement scope)
		{
			return GetCodeElement(Selection.ActivePoint, scope);
		}
		
		/// <summary>
		/// Asks the file's code model for the element of the given kind at point. A document
		/// without a code model, a lookup that throws and a null result each become a
		/// CommandException naming that kind.
		/// </summary>
		protected CodeElement GetCodeElement(TextPoint point, vsCMElement scope)
		{

			FileCodeModel fcm = this.ActiveDocument.ProjectItem.FileCodeModel;
			if (fcm == null)
			{
				throw new CommandException(string.Format("Cannot get CodeElement '{0}'. Document doesn't support FileCodeModel.", scope.ToString()));
			}
			
			CodeElement ret = null;
			try
			{
				ret = fcm.CodeElementFromPoint(point, scope);
			}
			catch
			{
				throw new CommandException(string.Format("Can't find element '{0}' from current position. Try positioning cursor inside a valid code element (class, method, etc.)", scope.ToString()));
			}
			if (ret == null)
			{
				throw new CommandException(string.Format("Can't find element '{0}' from current position. Try positioning cursor inside a valid code element (class, method, etc.)", scope.ToString()));
			}

			return ret;
		}
        
		/// <summary>
		/// Search order for GetAnyElementFromPoint: the first kind found at the point wins, so an
		/// attribute, local or member is returned before the type or namespace around it.
		/// </summary>
		public static vsCMElement[] CodeModelElements =
		{
			vsCMElement.vsCMElementAttribute,
			vsCMElement.vsCMElementDelegate,
			vsCMElement.vsCMElementLocalDeclStmt,
			vsCMElement.vsCMElementVariable,
			vsCMElement.vsCMElementProperty,
			vsCMElement.vsCMElementFunction,
			vsCMElement.vsCMElementStruct,
			vsCMElement.vsCMElementEnum,
			vsCMElement.vsCMElementInterface,
			vsCMElement.vsCMElementClass,
			vsCMElement.vsCMElementModule,
			vsCMElement.vsCMElementNamespace
		};
		
		protected CodeElement GetCodeElement(CodeElementTypes elementType)
		{
			return GetCodeElement(Selection.ActivePoint, elementType);
		}
		
		/// <summary>
		/// Selection and Document are answered without the code model by wrapping the selection's
		/// or document's start and end points in a CustomCodeElement. Every other kind needs a
		/// FileCodeModel and maps to one vsCMElement, and unlisted values are treated like
		/// AnyElement.
		/// </summary>
		protected CodeElement GetCodeElement(TextPoint point, CodeElementTypes elementType)
		{
			if (elementType == CodeElementTypes.Selection)
			{
				return new CustomCodeElement("Selection", this.GetSelectionStartPoint(), this.GetSelectionEndPoint());
			}
			else if (elementType == CodeElementTypes.Document)
			{
				return new CustomCodeElement(this.ActiveDocument.Name, System.IO.Path.Combine(this.ActiveDocument.Path, this.ActiveDocument.Name),
											 this.GetDocumentStartPoint(), this.GetDocumentEndPoint());
			}

			FileCodeModel fcm = this.ActiveDocument.ProjectItem.FileCodeModel;
			if (fcm == null)
			{
				throw new CommandException(string.Format("Cannot get CodeElement '{0}'. Document doesn't support FileCodeModel.", elementType.ToString()));
			}
			
			CodeElement ret = null;
			switch (elementType)
			{
				case CodeElementTypes.Namespace:
        			ret = this.GetCodeElementFromPoint(point, vsCMElement.vsCMElementNamespace);
        			break;
				case CodeElementTypes.Module:
        			ret = this.GetCodeElementFromPoint(point, vsCMElement.vsCMElementModule);
        			break;
				case CodeElementTypes.Class:
        			ret = this.GetCodeElementFromPoint(point, vsCMElement.vsCMElementClass);
        			break;
				case CodeElementTypes.Interface:
        			ret = this.GetCodeElementFromPoint(point, vsCMElement.vsCMElementInterface);
        			break;
				case CodeElementTypes.Enum:
        			ret = this.GetCodeElementFromPoint(point, vsCMElement.vsCMElementEnum);
        			break;
        		case CodeElementTypes.Function:
        			ret = this.GetCodeElementFromPoint(point, vsCMElement.vsCMElementFunction);
        			break;
        		case CodeElementTypes.Property:
        			ret = this.GetCodeElementFromPoint(point, vsCMElement.vsCMElementProperty);
        			break;
        		case CodeElementTypes.AnyElement:
        			ret = this.GetAnyElementFromPoint(point);
        			break;
        		default:
        			ret = this.GetAnyElementFromPoint(point);
        			break;
			}

			return ret;
		}
		
		/// <summary>
		/// The exception for each kind is swallowed so that the search can go on; it throws only
		/// when no kind yields an element.
		/// </summary>
		private CodeElement GetAnyElementFromPoint(TextPoint point)
		{
			CodeElement ret = null;
			
			foreach(var elementType in CodeModelElements)
			{
				try
				{
					ret = this.GetCodeElementFromPoint(point, elementType);
				}
				catch
				{
				}
				
				if (ret != null)
					break;
			}
			
			if (ret == null)
			{
				throw new CommandException("Can't find any element from current position. Try positioning cursor inside a valid code element (class, method, etc.)");
			}
			
			return ret;			
		}
		
		/// <summary>
		/// Does not check FileCodeModel first; a null code model fails inside the try and therefore
		/// surfaces as the same "Can't find element" CommandException.
		/// </summary>
		protected CodeElement GetCodeElementFromPoint(TextPoint point, vsCMElement scope)
		{
			CodeElement ret = null;

			FileCodeModel fcm = this.ActiveDocument.ProjectItem.FileCodeModel;

			try
			{
				ret = fcm.CodeElementFromPoint(point, scope);
			}
			catch
			{
				throw new CommandException(string.Format("Can't find element '{0}' from current position. Try positioning cursor inside a valid code element (class, method, etc.)", scope.ToString()));
			}
			if (ret == null)
			{
				throw new CommandException(string.Format("Can't find element '{0}' from current position. Try positioning cursor inside a valid code element (class, method, etc.)", scope.ToString()));
			}

			return ret;
		}
		protected CodeElement GetActualCodeElement(vsCMElement scope)
		{
			return GetCodeElementFromPoint(this.Selection.ActivePoint, scope);
		}
		
		/// <summary>
		/// The part-based cases go through helpers that return null instead of throwing when the
		/// code model cannot supply that part for the element.
		/// </summary>
		protected TextPoint GetCodePoint(CodeElement codeElement, CodePositions position)
		{
			TextPoint ret = null;
			
			switch (position)
			{
				case CodePositions.StartOfSelection:
				case CodePositions.StartOfElement:
				case CodePositions.StartOfDocument:
					ret = codeElement.StartPoint;
					break;
				case CodePositions.EndOfSelection:
				case CodePositions.EndOfElement:
				case CodePositions.EndOfDocument:
					ret = codeElement.EndPoint;
					break;
				// An element without attributes has no attributes part, so both attribute
				// positions fall back to the start of the whole element including attributes.
				case CodePositions.StartOfAttributes:
					ret = this.GetCodeStartPoint(codeElement, vsCMPart.vsCMPartAttributesWithDelimiter);
					if (ret == null)
					{
						ret = this.GetCodeStartPoint(codeElement, vsCMPart.vsCMPartWholeWithAttributes);
					}
					break;
				case CodePositions.EndOfAttributes:
					ret = this.GetCodeEndPoint(codeElement, vsCMPart.vsCMPartAttributesWithDelimiter);
					if (ret == null)
					{
						ret = this.GetCodeStartPoint(codeElement, vsCMPart.vsCMPartWholeWithAttributes);
					}
					break;
				case CodePositions.StartOfWhole:
					ret = this.GetCodeStartPoint(codeElement, vsCMPart.vsCMPartWholeWithAttributes);
					break;
				case CodePositions.EndOfWhole:
					ret = this.GetCodeEndPoint(codeElement, vsCMPart.vsCMPartWholeWithAttributes);
					break;
				case CodePositions.StartOfBody:
					ret = this.GetCodeStartPoint(codeElement, vsCMPart.vsCMPartBody);
					break;
				case CodePositions.EndOfBody:
					ret = this.GetCodeEndPoint(codeElement, vsCMPart.vsCMPartBody);
					break;
				case CodePositions.StartOfHeader:
					ret = this.GetCodeStartPoint(codeElement, vsCMPart.vsCMPartHeader);
					break;
				// Fields are taken to begin where the body begins; where they end is found by
				// scanning the children in GetFieldsEndPoint.
				case CodePositions.StartOfFields:
					ret = this.GetCodeStartPoint(codeElement, vsCMPart.vsCMPartBody);
					break;
				case CodePositions.EndOfFields:
					ret = this.GetFieldsEndPoint(codeElement);
					break;
			}
			
			return ret;
		}
		
		private TextPoint GetCodeStartPoint(CodeElement codeElement, vsCMPart part)
		{
			TextPoint ret = null;
			
			try
			{
				ret = codeElement.GetStartPoint(part);
			}
			catch 
			{
			}
			
			return ret;
		}
		
		private TextPoint GetCodeEndPoint(CodeElement codeElement, vsCMPart part)
		{
			TextPoint ret = null;
			
			try
			{
				ret = codeElement.GetEndPoint(part);
			}
			catch
			{
			}
			
			return ret;
		}
		
		/// <summary>
		/// Walks the children in order, skipping attributes and stopping at the first child that is
		/// not a variable, so only the leading run of fields counts. For a class with fields a and
		/// b followed by a method, the result is the start of the line after b; with no leading
		/// field it is the start of the body. Any exception is written to the output window, and
		/// the point found so far, which may be the body start or null, is returned.
		/// </summary>
		private TextPoint GetFieldsEndPoint(CodeElement codeElement)
		{
			TextPoint ret = null;
			
			try
			{
				ret = this.GetCodeStartPoint(codeElement, vsCMPart.vsCMPartBody);
				if (ret != null)
				{
					CodeElement lastFieldElement = null;
					foreach (CodeElement child in codeElement.Children)
					{
						if (child.Kind == vsCMElement.vsCMElementAttribute)
						{
							continue;
						}
						else if (child.Kind != vsCMElement.vsCMElementVariable)
						{
							break;
						}
						lastFieldElement = child;
					}
					
					if (lastFieldElement != null)
					{
						ret = lastFieldElement.GetEndPoint(vsCMPart.vsCMPartWholeWithAttributes);
						// Moving to the start of the next line gives a spot for a new field line
						// under the last field rather than right after its semicolon.
						var lep = ret.CreateEditPoint();
						lep.StartOfLine();
						lep.LineDown(1);
						ret = lep;
					}
					else
					{
						ret = codeElement.GetStartPoint(vsCMPart.vsCMPartBody);
					}
				}
			}
			catch (Exception ex)
			{
				this.OutputWindow.OutputString((ex.ToString() + "\n"));
			}
			
			return ret;
		}
		
		private TextPoint GetSelectionStartPoint()
		{
			return this.Selection.TopPoint;
		}
		
		private TextPoint GetSelectionEndPoint()
		{
			return this.Selection.BottomPoint.CreateEditPoint();
		}
		
		/// <summary>
		/// Both read the document's TextDocument object; they are used only for
		/// CodeElementTypes.Document.
		/// </summary>
		private TextPoint GetDocumentStartPoint()
		{
			return ((EnvDTE.TextDocument)this.ActiveDocument.Object("TextDocument")).StartPoint;
		}
		
		private TextPoint GetDocumentEndPoint()
		{
			return ((EnvDTE.TextDocument)this.ActiveDocument.Object("TextDocument")).EndPoint;
		}
        
		#endregion
		
        #region Accelerator methods
        
		/// <summary>Determines whether shortcut is first or last word on command line</summary>
        public virtual bool ShortcutIsFirst
        {
        	get { return false; }
        }
            
		/// <summary>
		/// Compares Shortcut case-insensitively with the first or last word, depending on
		/// ShortcutIsFirst, so a typed "PROP" matches Shortcut "prop".
		/// </summary>
		public virtual bool MatchShortcut()
		{
			if (ShortcutIsFirst)
			{
				return string.Compare(this.FirstWord, this.Shortcut, true) == 0;
			}
			
			return string.Compare(this.LastWord, this.Shortcut, true) == 0;
		}
		
		/// <summary>
		/// String that Arguments splits on; it may be longer than one character.
		/// </summary>
		public virtual string Delimiter
		{
			get { return " "; }
		}
	
        public abstract string Shortcut { get; }
        
        /// <summary>
        /// Either "*" or a semicolon list of extensions with their leading dot, checked by
        /// QueryHandle.
        /// </summary>
        public virtual string SupportedExtensions
        {
        	get { return "*"; }
        }
        
        public virtual bool RequiresDocument
        {
        	get { return true; }
        }
        
        public virtual bool RequiresSelection
        {
        	get { return false; }
        }        
		#endregion
	}
}

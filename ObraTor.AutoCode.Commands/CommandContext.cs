/*
 * Captures, at construction, a snapshot of the editor state that a command is checked and run
 * against: the window, the document, the selection, the lower-case extension, the line text and
 * its first and last words. The line comes from a passed command line, which also marks the
 * context as invoked from input, or otherwise from the caret's line in the editor. The catalog and
 * the common-data dictionary are passed through unchanged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using EnvDTE;

namespace ObraTor.AutoCode.Commands
{
	public class CommandContext : ICommandContext
	{
		private EnvDTE80.DTE2 _dte;
		private Dictionary<string, object> _commonData = null;
		
		private Window _currentWindow = null;
		private Document _currentDocument = null;
		private TextSelection _currentSelection = null;
		
		private ICommandCatalog _commandCatalog = null;
		
		private string _documentExtension = string.Empty;
		private string _currentLineText = string.Empty;
		private string _firstWord = string.Empty;
		private string _lastWord = string.Empty;
		
		private bool _isInvokedFromInput = false;
		
        /// <summary>
        /// Editor invocation: the line text is read from the caret's line and IsInvokedFromInput is
        /// false, which makes CommandBase.Execute clear that line before rendering.
        /// </summary>
        public CommandContext(EnvDTE80.DTE2 dte, ICommandCatalog commandCatalog, Dictionary<string, object> commonData)
        {
			InitProperties(dte, null);
			
			_commandCatalog = commandCatalog;
			_commonData = commonData;
			_isInvokedFromInput = false;
        }
        
        /// <summary>
        /// The supplied command line is used as the line text instead of the editor's, and
        /// IsInvokedFromInput is true, so the editor line is left alone.
        /// </summary>
        public CommandContext(EnvDTE80.DTE2 dte, ICommandCatalog commandCatalog, Dictionary<string, object> commonData, string commandLine)
        {
			InitProperties(dte, commandLine);
			
			_commandCatalog = commandCatalog;
			_commonData = commonData;
			_isInvokedFromInput = true;
        }
        
        private void InitProperties(EnvDTE80.DTE2 dte, string commandLine)
        {
			_dte = dte;
			_currentWindow = _dte.ActiveWindow;
			_currentDocument = _dte.ActiveDocument;
			
			// Without an active document the selection stays null and the extension stays empty,
			// which also makes GetCurrentLineText return "".
			if (_currentDocument != null)
			{
				_currentSelection = (TextSelection)_currentDocument.Selection;
				_documentExtension = Path.GetExtension(_currentDocument.Name).ToLower();
			}
			
			_currentLineText = commandLine;
			if (_currentLineText == null)
			{
				_currentLineText = GetCurrentLineText();
			}
			
			// Trimming before splitting on single spaces keeps padding out of the first and last
			// word: "  foo bar prop " gives "foo" and "prop", a one-word line gives that word for
			// both, and an empty line gives "" for both.
			string[] words = _currentLineText.Trim().Split(' ');
			_firstWord = words[0];
			_lastWord = words[words.Length - 1];
        }
				
		public Window CurrentWindow
		{
			get { return _currentWindow; }
    	}
    	
    	public Document CurrentDocument
    	{
    		get { return _currentDocument; }
    	}
    	
    	public TextSelection CurrentSelection
    	{
    		get { return _currentSelection; }
    	}
    	
    	public ICommandCatalog CommandCatalog
    	{
    		get { return _commandCatalog; }
    	}
    	
    	public Dictionary<string, object> CommonData
    	{
    		get { return _commonData;	}
    	}
    	        
    	public string DocumentExtension
        {
        	get { return _documentExtension; }
        }
        
        public string CurrentLineText
    	{
    		get { return _currentLineText; }
    	}
    	
        public string FirstWord
    	{
    		get { return _firstWord; }
    	}
    	
    	public string LastWord
    	{
    		get { return _lastWord; }
    	}

    	public bool IsInvokedFromInput
    	{
    		get { return _isInvokedFromInput; }
    	}
		  
		/// <summary>
		/// Any failure, such as a null selection, yields "" instead of an exception.
		/// </summary>
		private string GetCurrentLineText()
		{
			string ret = string.Empty;
			try
			{
				var tp = _currentSelection.ActivePoint;
				var startPoint = tp.CreateEditPoint();
				var endPoint = tp.CreateEditPoint();
				startPoint.StartOfLine();
				endPoint.EndOfLine();
				ret = startPoint.GetText(endPoint);
			}
			catch
			{
			}
			return ret;
		}
    }
}

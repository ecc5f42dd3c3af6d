/*
 * Contracts between the host and its commands. A catalog loads command files and each file yields
 * commands. Each command is set up once with Initialize; then, for each invocation, it gets a
 * context through SetContext before QueryHandle and Execute are called, and the outcome is read
 * from Response. The context holds the editor snapshot, and the response holds the handled flag,
 * the return value and the errors.
 */
using System.Collections.Generic;

namespace ObraTor.AutoCode.Commands
{
	public interface ICommand
	{
		string Name { get; }
		int Priority { get; }
		
		#region Metadata
		string Description { get; }
		string Usage { get; }
		string LanguageCategory { get; }
		string Category { get; }
		string HelpUrl { get; }
		string Author { get; }
		#endregion
		
		#region Settings
		string Shortcut { get; }
		int Timeout { get; }
		bool Debug { get; }
		#endregion
		
		#region Methods
        /// <summary>
        /// Reports whether the command is ready to run; CommandBase always returns true.
        /// </summary>
        bool EnsureCompiled();
        #endregion
        
        #region Errors
        bool HasErrors { get; }
		string ErrorText { get; }
		string ErrorTextEx { get; }
		string SourceCode { get; }
		#endregion
		
		#region Addin methods
		void Initialize(EnvDTE80.DTE2 dte, EnvDTE.AddIn instance, EnvDTE.OutputWindowPane output);
		#endregion
		
		#region Runtime methods
		/// <summary>
		/// Must be called before QueryHandle and Execute, since CommandBase reads the context in
		/// both and resets its cached arguments here.
		/// </summary>
		void SetContext(ICommandContext context);
        /// <summary>
        /// True when the command applies to the current line, document, selection and file
        /// extension.
        /// </summary>
        bool QueryHandle();
        void Execute(string commandArgs);
        ICommandResponse Response { get; }
        #endregion
	}
	
	public interface ICommandCatalog
	{
		List<ICommand> Commands { get; }
		Dictionary<string, ICommandFile> CommandFiles { get; }
		void LoadCommands();
		
		#region Internal Methods
		string CurrentUserPath { get; }
		string AllUsersPath { get; }
		ICommandFile[] AddFolder(string path);
		ICommandFile Add(string fileName);
        ICommand[] Remove(string fileName);
        ICommandFile Refresh(string fileName);
        bool Exists(string fileName);
        #endregion
        
        #region Errors
        bool HasErrors { get; }
		string ErrorText { get; }
		string ErrorTextEx { get; }
		#endregion
	}
	
	public interface ICommandContext
	{
		EnvDTE.Window CurrentWindow { get; }
    	EnvDTE.Document CurrentDocument { get; }
    	EnvDTE.TextSelection CurrentSelection { get; }
    	ICommandCatalog CommandCatalog { get; }
    	Dictionary<string, object> CommonData { get; }
		string DocumentExtension { get; }
		string CurrentLineText { get; }
		string FirstWord { get; }
    	string LastWord { get; }
    	bool IsInvokedFromInput { get; }
	}
	
	public interface ICommandFile
	{
		bool Load(string fileName);
		string FileName { get; }
		ICommand[] GetCommands();
		
		#region Errors
		bool HasErrors { get; }
		string ErrorText { get; }
		string ErrorTextEx { get; }
		#endregion
	}
	
	public interface ICommandResponse
	{	
		bool Handled { get; set; }
		
		object ReturnValue { get; set; }
    		   
		#region Errors
    	bool HasErrors { get; }
    	string ErrorText { get; set; }
    	string ErrorTextEx { get; set; }
    	#endregion
    	
    	void Clear();
	}
}

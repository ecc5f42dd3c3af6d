using System;
using System.Xml;
using System.IO;
using System.Resources;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

// Custom 
using ObraTor.AutoCode.Commands;
using ObraTor.AutoCode.Templates;

namespace ObraTor.AutoCode.Templates
{
	#region SmartFormat element

	[Serializable()]
	[XmlRoot("SmartFormat", Namespace="http://schemas.obrator.net/AutoCode/v3.0")]
	public class ElementSmartFormat
	{
		ElementPosition _start;
		ElementPosition _end;
		
		public ElementSmartFormat()
		{
			// Defaults select the whole current selection when the template omits Start or End.
			_start = new ElementPosition("Selection", CodePoints.StartOfElement);
			_end = new ElementPosition("Selection", CodePoints.EndOfElement);
		}
		
		[XmlElement("Start")]
		public ElementPosition Start 
		{
			get {return _start;}
			set {_start = value;}
		}

		[XmlElement("End")]
		public ElementPosition End 
		{
			get {return _end;}
			set {_end = value;}
		}
	}

	#endregion




	#region CommandInfo element

	[Serializable()]
	[XmlRoot("CommandInfo", Namespace="http://schemas.obrator.net/AutoCode/v3.0")]
	public class ElementCommandInfo
	{
		string _description = string.Empty;
		/// <summary>
		/// Templates without a LanguageCategory fall into "Common".
		/// </summary>
		string _languageCategory = "Common";
		string _category = string.Empty;
		string _helpUrl = string.Empty;
		string _author = string.Empty;
		string _usage = string.Empty;
		
		public ElementCommandInfo()
		{
		}

		[XmlElement("Description")]
		public string Description 
		{
			get {return _description;}
			set {_description = value;}
		}
		
		[XmlElement("Usage")]
		public string Usage
		{
			get {return _usage;}
			set {_usage = value;}
		}
		
		[XmlElement("LanguageCategory")]
		public string LanguageCategory 
		{
			get {return _languageCategory;}
			set {_languageCategory = value;}
		}

		[XmlElement("Category")]
		public string Category 
		{
			get {return _category;}
			set {_category = value;}
		}

		[XmlElement("HelpUrl")]
		public string HelpUrl 
		{
			get {return _helpUrl;}
			set {_helpUrl = value;}
		}
		
		[XmlElement("Author")]
		public string Author 
		{
			get {return _author;}
			set {_author = value;}
		}
	}

	#endregion
}

namespace ObraTor.AutoCode.Catalog
{
	#region CommandSourceCode class

	/// <summary>
	/// Summary description for CommandSourceCode.
	/// </summary>
	public class CommandSourceCode: ICommandFile
	{
		string  _language;
		string	_fileName;
		bool	_isCompiled;
		ICommand[] _commands;

		// Errors.
		string  _errorText;
		string  _errorTextEx;

		#region Ctor - Dispose - Properties

		/// <summary>
		/// Constructor.
		/// </summary>
		public CommandSourceCode()
		{
		}

		/// <summary>
		/// Gets the command file name.
		/// </summary>
		public string FileName
		{
			get
			{
				return _fileName;
			}
		}

		#endregion




		#region Loading



		/// <summary>
		/// Load a template file from disk.
		/// </summary>
		/// <param name="fileName">File name.</param>
		public bool Load(string fileName)
		{
			//  Initializza.
			_fileName = fileName;
			// Resetting the compile state lets a later GetCommands recompile after the file is
			// reloaded.
			_isCompiled = false;
			_commands = null;
			_errorText = null;
			_errorTextEx = null;

			// Verify file errors based on the file extension.
			if (File.Exists(_fileName))
			{
				// Get the language from the file extension.
				string ext = Path.GetExtension(_fileName).ToLower();
				switch (ext)
				{
					case ".autocs":
					case ".cs":
						_language = "csharp";
						break;
					
					case ".autovb":
					case ".vb":
						_language = "vb";
						break;

					case ".autovj":
					case ".jsl":
						_language = "vjsharp";
						break;

					default:
						_errorText		= string.Format("Unknown extension '{0}'.\r\n", ext);
						_errorTextEx	= string.Format("Unknown extension '{0}'.\r\n  Supported extension are: .autocs, .autovb, .autovj., .cs, .vb, .jsl\r\n", ext);
						// Returns before setting _language, so GetCommands should not be called
						// after a failed load.
						return false;
				}

				// Compilation and runtime errors will be reported later.
				return true;
			}
			else
			{
				_errorText = string.Format("File not found.\r\n", fileName);
				_errorTextEx = string.Format("Error loading code template '{0}'\r\n  File not found.\r\n", fileName);
			}

			return false;
		}

		/// <summary>
		/// Compiles and gets commands.
		/// </summary>
		/// <returns>An array of commands.</returns>
		public ICommand[] GetCommands()
		{
			// Compilation runs at most once per Load; after a failure it keeps returning null
			// without retrying.
			if (_commands == null && !_isCompiled)
			{
				TemplateCompiler compiler = new TemplateCompiler(_language);
				if (compiler.Compile(_fileName))
				{
					CommandAssembly assembly = new Catalog.CommandAssembly();
					// Errors come from the assembly object, so a successful compile that creates
					// no command still reports through it.
					if (assembly.Load(compiler.Assembly))
						_commands = assembly.GetCommands();

					// Get all possible error messages coming from the assembly load and instantiation.
					// (The catalog will report them).
					_errorText = assembly.ErrorText;
					_errorTextEx = assembly.ErrorTextEx;
				}
				else
				{
					// Get all possible error messages coming from the compiler.
					// (The catalog will report them).
					_errorText = compiler.ErrorText;
					_errorTextEx = compiler.ErrorTextEx;
				}

				// Remeber compilation was made once.
				_isCompiled = true;
			}

			return _commands;
		}

		#endregion




		#region Error Reporting

		public bool HasErrors
		{
			get
			{
				return !string.IsNullOrEmpty(_errorText);
			}
		}

		/// <summary>
		/// Errors that happened loading the file.
		/// Used by command catalog to display them into the Output window.
		/// </summary>
		public string ErrorText
		{
			get
			{
				return _errorText;
			}
		}

		/// <summary>
		/// Extended version of ErrorText. 
		/// (For backward compatibility only, This property should be removed.)
		/// </summary>
		public string ErrorTextEx
		{
			get
			{
				return _errorTextEx;
			}
		}

		#endregion
	}

	#endregion




	#region CommandAssembly class

	/// <summary>
	/// Summary description for CommandAssembly.
	/// </summary>
	public class CommandAssembly: ICommandFile
	{
		string  _fileName;
		System.Reflection.Assembly _assembly;
		ICommand[] _commands;

		// Errors.
		string  _errorText;
		string  _errorTextEx;

		/// <summary>
		/// Gets the command file name.
		/// </summary>
		public string FileName
		{
			get
			{
				return _fileName;
			}
		}





		/// <summary>Load an assembly given an object reference.</summary>
		public bool Load(System.Reflection.Assembly assembly)
		{
			//  Initializza.
			_fileName = assembly.FullName;
			_commands = null;
			_errorText = null;
			_errorTextEx = null;
			_assembly = assembly;
			return true;
		}

		/// <summary>
		/// Load an assembly given its file name.
		/// </summary>
		public bool Load(string fileName)
		{
			//  Initializza.
			_fileName = fileName;
			_commands = null;
			_errorText = null;
			_errorTextEx = null;

			// Verify file existence.
			if (File.Exists(_fileName))
			{
				// Try loading the assembly.
				try
				{
					// Load the assembly.
					_assembly = Assembly.LoadFrom(fileName);
					return true;
				}
				catch(Exception ex)
				{
					_errorText = string.Format("{0}\r\n", ex.Message);
					_errorTextEx = string.Format("Error loading assembly '{0}'\r\n  {1}\r\n{2}", fileName, ex.Message, ex);
				}
			}
			else
			{
				_errorText = string.Format("File not found.\r\n", fileName);
				_errorTextEx = string.Format("Error loading assembly '{0}'\r\n  File not found.\r\n", fileName);
			}

			return false;
		}

		/// <summary>
		/// Gets commands by creating an instance of every
		/// non abstract type of the assembly that implements ICommand.
		/// </summary>
		/// 
		/// <returns>An array of commands.</returns>
		public ICommand[] GetCommands()
		{
			// Errors are cleared on each call, but cached commands are returned without rebuilding
			// them.
			_errorText = null;
			_errorTextEx = null;

			if (_commands == null)
			{
				try
				{
					List<ICommand> commands = new List<ICommand>();
					foreach (Type type in _assembly.GetTypes())
					{
						// Abstract types and interfaces are skipped because they cannot be
						// instantiated.
						if ( typeof(ICommand).IsAssignableFrom(type) && !type.IsAbstract)
						{
							// Creates through the type name with the default constructor; a type
							// without one makes the whole call fail.
							ICommand cmd = (ICommand)_assembly.CreateInstance(type.ToString());
							commands.Add(cmd);
						}
					}

					_commands = commands.ToArray();
				}
				catch(Exception ex)
				{
					_errorText = string.Format("{0}\r\n", ex.Message);
					_errorTextEx = string.Format("Error creating commands from '{0}'\r\n  {1}\r\n{2}", _fileName, ex.Message, ex);
				}
			}

			return _commands;
		}





		#region Error Reporting

		public bool HasErrors
		{
			get
			{
				return !string.IsNullOrEmpty(_errorText);
			}
		}

		/// <summary>
		/// Errors that happened loading the file.
		/// Used by command catalog to display them into the Output window.
		/// </summary>
		public string ErrorText
		{
			get
			{
				return _errorText;
			}
		}

		/// <summary>
		/// Extended version of ErrorText. 
		/// (For backward compatibility only, This property should be removed.)
		/// </summary>
		public string ErrorTextEx
		{
			get
			{
				return _errorTextEx;
			}
		}

		#endregion
	}

	#endregion
}

namespace ObraTor.AutoCode.Templates
{
	#region Paths class

	/// <summary>
	/// Summary description for Paths helper class.
	/// </summary>
	public class Paths
	{
		// Version.
		static string _version;

		static string _visualStudioPath;
		static string _autoCodeCommandsAssembly;

		/// <summary>Initialize with the Visual Studio version.</summary>
		public static void Initialize(string version)
		{
			_version = version;
		}

		/// <summary>Gets the VS installation path based on the Registry.</summary>
		public static string VisualStudioPath
		{
			get
			{
				if (_visualStudioPath == null)
				{
					string keyName = @"SOFTWARE\Microsoft\VisualStudio\8.0\Setup\VS";
					// Only versions starting with "9" switch keys; every other version reads the
					// 8.0 key.
					if (_version != null && _version.StartsWith("9"))
						keyName = @"SOFTWARE\Microsoft\VisualStudio\9.0\Setup\VS";

					Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName);
					if (rk == null)
						throw new DirectoryNotFoundException(string.Format("IDE setup key 'HKEY_LOCAL_MACHINE\\{0}' not found.", keyName));
					// The result is cached for the process lifetime, so later Initialize calls do
					// not change it.
					_visualStudioPath = (string)rk.GetValue("ProductDir");
				}

				return _visualStudioPath;
			}
		}

		/// <summary>Gets the path of EnvDTE.dll.</summary>
		public static string EnvDTEAssembly
		{
			get
			{
				return System.IO.Path.Combine(VisualStudioPath, @"Common7\IDE\PublicAssemblies\EnvDTE.dll");
			}
		}

		/// <summary>Gets the path of EnvDTE80.dll</summary>
		public static string EnvDTE80Assembly
		{
			get
			{
				return System.IO.Path.Combine(VisualStudioPath, @"Common7\IDE\PublicAssemblies\EnvDTE80.dll");
			}
		}

		/// <summary>Gets the path of AutoCode.Commands.dll.</summary>
		public static string AutoCodeCommandsAssembly
		{
			get
			{
				if (_autoCodeCommandsAssembly == null)
				{
					Type type = typeof(Commands.ICommand);
					// Gives compiled templates a reference to the same commands assembly the
					// add-in loaded.
					_autoCodeCommandsAssembly = type.Assembly.Location;
				}

				return _autoCodeCommandsAssembly;
			}
		}
	}

	#endregion




	#region ElementPosition

	[Serializable()]
	[XmlRoot("Position", Namespace="http://schemas.obrator.net/AutoCode/v3.0")]
	public class ElementPosition
	{
		string _codeElement = "Selection";
		CodePoints _codePoint = CodePoints.StartOfElement;

		public ElementPosition()
		{
		}

		public ElementPosition(string codeElement, CodePoints codePoint)
		{
			_codeElement = codeElement;
			_codePoint = codePoint;
		}

		[XmlAttribute("codeElement")]
		public string CodeElement 
		{
			get {return _codeElement;}
			set {_codeElement = value;}
		}
		
		[XmlAttribute("codePoint")]
		public CodePoints CodePoint 
		{
			get {return _codePoint;}
			set {_codePoint = value;}
		}
	}

	#endregion




	#region ElementTryToShow

	[Serializable()]
	[XmlRoot("TryToShow", Namespace="http://schemas.obrator.net/AutoCode/v3.0")]
	public class ElementTryToShow : ElementPosition
	{
		public ElementTryToShow()
		{
		}

		[XmlAttribute("how")]
		public HowToShow How 
		{
			get {return _how;}
			set {_how = value;}
		}

		/// <summary>
		/// Names match the IDE's pane show options so XML values read as those modes.
		/// </summary>
		public enum HowToShow
		{
			vsPaneShowAsIs,
			vsPaneShowCentered,
			vsPaneShowTop
		}

		HowToShow _how;
	}
	#endregion




	#region Codes element

	[Serializable()]
	[XmlRoot("Codes", Namespace="http://schemas.obrator.net/AutoCode/v3.0")]
	public class ElementCodes : List<Code>
	{
		public ElementCodes()
		{
		}
	}


	#endregion




	#region TemplateCompiler Class

	/// <summary>
	/// Summary description for TemplateCompiler.
	/// </summary>
	public class TemplateCompiler
	{
		string _language;
		string  _errorText;
		string  _errorTextEx;
		System.Reflection.Assembly _assembly;

		public TemplateCompiler(string language)
		{
			_language = language;
		}

		/// <summary>
		/// Gets the assembly after the compilation.
		/// </summary>
		public System.Reflection.Assembly Assembly
		{
			get
			{
				return _assembly;
			}
		}

		/// <summary>
		/// Compiles one or more files.
		/// </summary>
		/// <param name="files">List of files to compile.</param>
		/// <returns>True if Ok</returns>
		public bool Compile(params string[] files)
		{
			_errorText = null;
			_errorTextEx = null;

			// Try compiling.
			try
			{
				System.CodeDom.Compiler.CompilerParameters cps = GetParameters();

				// Compile code.
				System.CodeDom.Compiler.CodeDomProvider codeDomProvider = System.CodeDom.Compiler.CodeDomProvider.CreateProvider(_language);	
				// The provider is disposed only on success; an exception skips Dispose.
				System.CodeDom.Compiler.CompilerResults res = codeDomProvider.CompileAssemblyFromFile(cps, files);
				codeDomProvider.Dispose();

				return ManageResults(res);
			}
			catch(Exception ex)
			{
				_errorText		= string.Format("{0}\r\n", ex.Message);
				_errorTextEx	= string.Format("Error compiling source code.  {0}\r\n{1}", ex.Message, ex);
			}

			return false;
		}

		/// <summary>
		/// Compiles code.
		/// </summary>
		/// <param name="codeUnit">Generated code.</param>
		/// <returns>True if Ok</returns>
		public bool Compile(System.CodeDom.CodeCompileUnit codeUnit)
		{
			_errorText = null;
			_errorTextEx = null;

			// Try compiling.
			try
			{
				System.CodeDom.Compiler.CompilerParameters cps = GetParameters();

				// Compile code.
				System.CodeDom.Compiler.CodeDomProvider codeDomProvider = System.CodeDom.Compiler.CodeDomProvider.CreateProvider(_language);	
				System.CodeDom.Compiler.CompilerResults res = codeDomProvider.CompileAssemblyFromDom(cps, codeUnit);
				codeDomProvider.Dispose();

				return ManageResults(res);
			}
			catch(Exception ex)
			{
				_errorText		= string.Format("{0}\r\n", ex.Message);
				_errorTextEx	= string.Format("Error compiling source code.  {0}\r\n{1}", ex.Message, ex);
			}

			return false;
		}
	
		/// <summary>
		/// Gets the compiler parameters.
		/// </summary>
		private System.CodeDom.Compiler.CompilerParameters GetParameters()
		{
			System.CodeDom.Compiler.CompilerParameters cps = new System.CodeDom.Compiler.CompilerParameters();
			
			// Add standard Namespaces.
			cps.ReferencedAssemblies.Add("System.dll");
			cps.ReferencedAssemblies.Add("System.Xml.dll");
			cps.ReferencedAssemblies.Add("System.Data.dll");
			cps.ReferencedAssemblies.Add("System.Drawing.dll");
			cps.ReferencedAssemblies.Add("System.Windows.Forms.dll");
		
			// Load the DTE80 assembly so you can use it into your templates; the assembly that
			// holds the EnvDTE types at run time is referenced too, since EnvDTE.dll may forward
			// its types to it.
			cps.ReferencedAssemblies.Add(Paths.EnvDTEAssembly);
			cps.ReferencedAssemblies.Add(Paths.EnvDTE80Assembly);
			cps.ReferencedAssemblies.Add(typeof(EnvDTE.DTE).Assembly.Location);
			cps.ReferencedAssemblies.Add(Paths.AutoCodeCommandsAssembly);

			// Output options.
			cps.GenerateInMemory = true;
			cps.IncludeDebugInformation = true;

			return cps;
		}

		/// <summary>
		/// Manage results of the compiler.
		/// </summary>
		/// <param name="res">Compiler results.</param>
		private bool ManageResults(System.CodeDom.Compiler.CompilerResults res)
		{
			// Get the result. In error, don't do anything, or display the error.
			if (res.Errors.HasErrors == false)
			{
				_assembly = res.CompiledAssembly;
				return true;
			}
			else
			{
				// The short text stays generic; per-error detail with file, line and number goes
				// into ErrorTextEx.
				_errorText = "Error compiling source code.\r\n";
				_errorTextEx = "Error compiling source code:\r\n";

				foreach (System.CodeDom.Compiler.CompilerError error in res.Errors)
				{
					// Each error appends a line such as "  T.autocs - Line 12: error CS1002: ;
					// expected".
					_errorTextEx = string.Format("{0}  {1} - Line {2}: error {3}: {4}\r\n",
						_errorTextEx, Path.GetFileName(error.FileName), error.Line, error.ErrorNumber, error.ErrorText);
				}
			}		

			return false;
		}





		#region Error Reporting

		public bool HasErrors
		{
			get
			{
				return !string.IsNullOrEmpty(_errorText);
			}
		}

		public string ErrorText
		{
			get
			{
				return _errorText;
			}
		}

		public string ErrorTextEx
		{
			get
			{
				return _errorTextEx;
			}
		}

		#endregion
	}

	#endregion
	
	#region CommandCode

	[Serializable()]
	[XmlRoot("CommandCode", Namespace="http://schemas.obrator.net/AutoCode/v3.0")]
	public class ElementCommandCode
	{
		ElementExecute _execute;
		ElementRender _render;
		ElementCodes _codes;
		ElementSmartFormat _smartFormat;
		ElementSelection _selection;
		ElementTryToShow _tryToShow;
		ElementScript _script;
		/// <summary>
		/// Template code defaults to C# when the language attribute is absent.
		/// </summary>
		string _language = "csharp";

		public ElementCommandCode()
		{
			_codes = new ElementCodes();
			_selection = new ElementSelection();
		}

		[XmlAttribute("language")]
		public string Language 
		{
			get {return _language;}
			set {_language = value;}
		}
		
		[XmlElement("Execute")]
		public ElementExecute Execute 
		{
			get {return _execute;}
			set {_execute = value;}
		}

		[XmlElement("Render")]
		public ElementRender Render 
		{
			get {return _render;}
			set {_render = value;}
		}

		/// <summary>
		/// Without an XmlElement attribute this serializes under its property name "Codes".
		/// </summary>
		public ElementCodes Codes 
		{
			get {return _codes;}
			set {_codes = value;}
		}
		
		[XmlElement("SmartFormat")]
		public ElementSmartFormat SmartFormat
		{
			get {return _smartFormat;}
			set {_smartFormat = value;}
		}
		
		[XmlElement("Selection")]
		public ElementSelection Selection 
		{
			get {return _selection;}
			set {_selection = value;}
		}

		[XmlElement("TryToShow")]
		public ElementTryToShow TryToShow
		{
			get {return _tryToShow;}
			set {_tryToShow = value;}
		}
		
		[XmlElement("Script")]
		public ElementScript Script 
		{
			get {return _script;}
			set {_script = value;}
		}
	}
	#endregion




	#region Command

	[Serializable()]
	[XmlType("Command")]
	[XmlRoot(Namespace="http://schemas.obrator.net/AutoCode/v3.0")]
	public class ElementCommand
	{
		string _name;
		/// <summary>
		/// Commands without a priority attribute get 100 and sort after any lower value.
		/// </summary>
		int _priority = 100;
		ElementCommandInfo _commandInfo;
		ElementCommandBehavior _commandBehavior;
		ElementCommandCode _commandCode;

		public ElementCommand()
		{
			_commandInfo = new ElementCommandInfo();
			_commandBehavior = new ElementCommandBehavior();
			_commandCode = new ElementCommandCode();
		}
		
		[XmlAttribute("name")]
		public string Name 
		{
			get {return _name;}
			set {_name = value;}
		}

		[XmlAttribute("priority")]
		public int Priority 
		{
			get {return _priority;}
			set {_priority = value;}
		}
		
		[XmlElement("CommandInfo")]
		public ElementCommandInfo CommandInfo 
		{
			get {return _commandInfo;}
			set {_commandInfo = value;}
		}
		
		[XmlElement("CommandBehavior")]
		public ElementCommandBehavior CommandBehavior 
		{
			get {return _commandBehavior;}
			set {_commandBehavior = value;}
		}
		
		[XmlElement("CommandCode")]
		public ElementCommandCode CommandCode 
		{
			get {return _commandCode;}
			set {_commandCode = value;}
		}
	}

	#endregion
}

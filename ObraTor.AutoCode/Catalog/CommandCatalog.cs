using System;
using System.Collections.Generic;
using System.IO;

using EnvDTE;
using EnvDTE80;
using Microsoft.Win32;

namespace ObraTor.AutoCode.Catalog
{
	public class CommandCatalog: Commands.ICommandCatalog
	{
		#region Private Fields

		private bool _suspendEventRaising = false;
		
		// Loaded by the constructor.
		private EnvDTE80.DTE2			_dte;
		private EnvDTE.AddIn			_instance;
		private EnvDTE.OutputWindowPane	_output;
		
		// The dictionary of the catalog.
		private	Dictionary<string, Commands.ICommandFile>	_commandFiles;
		
		// List of commands built from the command files.
		private List<Commands.ICommand>						_commands;

		// CommandFile errors.
		private string _errorText;
		private string _errorTextEx;

		// Command Folders for the Catalog.
		private string _currentUserPath;
		private string _allUsersPath;

		#endregion




		private const bool IS_PREMIUM = false;




		// Events.
		public event CommandCatalogChangedHandler OnCommandCatalogChanged;




		#region Ctor - Dispose - Properties

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dte">Application object.</param>
		/// <param name="instance">AddIn object.</param>
		/// <param name="output">Output window associated to the AddIn.</param>
		public CommandCatalog(DTE2 dte, AddIn instance, OutputWindowPane output)
		{
			_dte = dte;
			_instance = instance;
			_output = output;

			_commandFiles	= new Dictionary<string, Commands.ICommandFile>();
			_commands		= new List<Commands.ICommand>();

			// Do some executable work.
			if (_dte != null)
			{
				// Initialize static path.
				Templates.Paths.Initialize(_dte.Version);
			}
		}

		/// <summary>
		/// Suspend events.
		/// </summary>
		private bool SuspendEventRaising()
		{
			// Returns the previous flag so a nested caller can restore it; the outer caller's
			// suspension survives an inner Add or Remove.
			bool cached = _suspendEventRaising;
			_suspendEventRaising = true;
			return cached;
		}

		/// <summary>
		/// Resume events.
		/// </summary>
		private void ResumeEventRaising()
		{
			ResumeEventRaising(false);
		}

		/// <summary>
		/// Resume events.
		/// </summary>
		private void ResumeEventRaising(bool suspend)
		{
			// Passing the cached value from SuspendEventRaising restores the outer state instead
			// of always clearing it.
			_suspendEventRaising = suspend;
		}

		/// <summary>
		/// The collection of commands.
		/// </summary>
		public List<Commands.ICommand> Commands
		{
			get
			{
				return _commands;
			}
		}

		/// <summary>
		/// Gets the command files.
		/// </summary>
		public Dictionary<string, Commands.ICommandFile> CommandFiles
		{
			get
			{
				return _commandFiles;
			}
		}


		#endregion




		#region Add\Remove Methods

		/// <summary>
		/// Adds the files of a folder to the catalog.
		/// This operation is recursive o all the subfolders of the specified path. 
		/// </summary>
		/// <param name="path">The folder containing files.</param>
		public Commands.ICommandFile[] AddFolder(string path)
		{
			List<Commands.ICommandFile> files = new List<Commands.ICommandFile>();

			if (Directory.Exists(path))
			{
				// Avoid redundant raising events.
				bool cached = SuspendEventRaising();

				// Now loops through all possible files.
				foreach(string fileName in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
				{
					bool isValidName = false;
					
					switch (Path.GetExtension(fileName).ToLower())
					{
						case ".autox":
						case ".autocs":
						case ".autovb":
						case ".autovj":
							isValidName = true;
							break;

						default:
							isValidName = false;
							break;
					}

					if (isValidName)
					{
						Commands.ICommandFile file = Add(fileName);
					
						if (file != null)
							files.Add(file);
					}
				}

				// Restore Event raising status.
				ResumeEventRaising(cached);
				// This fires only when no outer caller had suspended events; inside LoadCommands
				// it is swallowed.
				FireCommandCatalogChanged(path, CommandCatalogChangeType.FolderAdded);
			}
			else
			{
				_output.OutputString(string.Format("Catalog.AddFolder didn't find directory '{0}'.\r\n\r\n", path));
			}

			// Returns only files that Add built; an empty array when the folder is missing or
			// holds no template.
			return files.ToArray();
		}

		/// <summary>
		/// Adds a file to the catalog.
		/// The method will check what kind of file is and perform the correct operations.
		/// </summary>
		/// <param name="fileName">The file to add.</param>
		public Commands.ICommandFile Add(string fileName)
		{
			Commands.ICommandFile file = null;
			Commands.ICommand[] cmds = null;
			bool fireEvent = false;

			if (fileName != null && File.Exists(fileName))
			{
				// cache it in lower cases with the full path.
				string lowerCaseName = fileName.ToLower();

				string ext = Path.GetExtension(lowerCaseName);
				// Templates, source files and assemblies each build their kind of file; any other
				// extension throws.
				switch (ext)
				{
					case ".autocs":
					case ".cs":
					case ".autovb":
					case ".vb":
					case ".autovj":
					case ".jsl":
						file = new Catalog.CommandSourceCode();
						break;

					case ".autox":
						file = new Catalog.CommandTemplate();
						break;
					
					case ".dll":
						file = new Catalog.CommandAssembly();
						break;

					default:
						throw new NotSupportedException(string.Format("Extension '{0}' is not supported.", ext));
				}

				if (file.Load(fileName))
					cmds = file.GetCommands();

				// The catalog keeps only the most recent file's errors, so each load overwrites
				// the previous ones.
				_errorText = file.ErrorText;
				_errorTextEx = file.ErrorTextEx;
				fireEvent = true;

				// Avoid redundant raising events.
				bool cached = SuspendEventRaising();

				// Update the dictionary; a file already in the catalog keeps its commands.
				if (file != null && !_commandFiles.ContainsKey(lowerCaseName))
				{
					_commandFiles.Add(lowerCaseName, file);

					// Update the list of commands.
					if (cmds != null)
						Add(cmds);
				}

				// Restore Event raising status.
				ResumeEventRaising(cached);
				if (fireEvent)
					FireCommandCatalogChanged(fileName, CommandCatalogChangeType.FileAdded);
			}
			else
			{
				_output.OutputString(string.Format("Catalog.AddFile didn't find file '{0}'.\r\n\r\n", fileName));
			}

			return file;
		}

		/// <summary>
		/// Add commands to the catalog.
		/// </summary>
		/// <param name="cmds">Array of commands.</param>
		void Add(Commands.ICommand[] cmds)
		{
			foreach(Commands.ICommand cmd in cmds)
				Add(cmd);
		}

		/// <summary>
		/// Add a command to the list.
		/// </summary>
		/// <param name="cmd">Command to add.</param>
		void Add(Commands.ICommand cmd)
		{
			// Put Initialization here so we will have less problem with addins.
			cmd.Initialize(_dte, _instance, _output);

			_commands.Add(cmd);
			// Resorting after each insert keeps the list ordered by ascending priority at all
			// times; List.Sort is not stable, so equal priorities may swap.
			_commands.Sort(CompareCommands);
		}

		/// <summary>
		/// Removes the unused commands from the list, reloads the file from disk, 
		/// and reinstantiate all the commands.
		/// </summary>
		/// <param name="fileName">The file to refresh.</param>
		public Commands.ICommandFile Refresh(string fileName)
		{
			// Avoid redundant raising events.
			bool cached = SuspendEventRaising();

			// Removing first keeps the re-added file from being skipped by the ContainsKey check
			// in Add.
			Remove(fileName.ToLower());

			Commands.ICommandFile file = Add(fileName);

			// Restore Event raising status.
			ResumeEventRaising(cached);
			// Fires even when the file vanished and Add returned null, as long as events were not
			// suspended.
			FireCommandCatalogChanged(fileName, CommandCatalogChangeType.Refreshed);

			return file;
		}

		/// <summary>
		/// Remove the file from the catalog.
		/// </summary>
		/// <param name="fileName">File name.</param>
		public Commands.ICommand[] Remove(string fileName)
		{
			fileName = fileName.ToLower();

			if (Exists(fileName))
			{
				// Avoid redundant raising events.
				bool cached = SuspendEventRaising();

				// Remove commands of this file first.
				Commands.ICommandFile file = _commandFiles[fileName];
				// For a template this may compile the file if it was never compiled, so removal
				// can have compile cost.
				Commands.ICommand[] cmds = file.GetCommands();

				if (cmds != null)
				{
					foreach(Commands.ICommand cmd in cmds)
						Remove(cmd);
				}

				// Remove the command file.
				if (_commandFiles.ContainsKey(fileName))
					_commandFiles.Remove(fileName);

				// Restore Event raising status.
				ResumeEventRaising(cached);
				FireCommandCatalogChanged(fileName, CommandCatalogChangeType.FileRemoved);

				// Returns the commands that were removed, or null when the file was not in the
				// catalog.
				return cmds;
			}

			return null;
		}

		/// <summary>
		/// Removes a command from the list.
		/// </summary>
		/// <param name="cmd">Command to remaove.</param>
		private void Remove(Commands.ICommand cmd)
		{
			_commands.Remove(cmd);
		}

		#endregion




		#region Utility

		/// <summary>
		/// Verifies if the specified file already exists in the collection of files.
		/// </summary>
		/// <param name="fileName"></param>
		public bool Exists(string fileName)
		{
			return _commandFiles.ContainsKey(fileName.ToLower());
		}

		/// <summary>
		/// Signals toi the Command Explorer (or anyone who wants to listen)
		/// that the commad catalog is changed.
		/// </summary>
		private void FireCommandCatalogChanged(string itemName, CommandCatalogChangeType changeType)
		{
			// Suppressed while any batch operation holds the suspension flag.
			if (!_suspendEventRaising && OnCommandCatalogChanged != null)
			{
				CommandCatalogChangedEventArgs args = new CommandCatalogChangedEventArgs(itemName, changeType);
				OnCommandCatalogChanged(this, args);
			}
		}

		/// <summary>
		/// Compare commands based on their priority.
		/// </summary>
		private static int CompareCommands(Commands.ICommand cmd1, Commands.ICommand cmd2)
		{
			// Subtraction gives ascending priority order, e.g. 50 vs 100 gives -50 so 50 comes
			// first; values far apart could overflow int.
			return cmd1.Priority - cmd2.Priority;
		}

		#endregion




		#region Error Reporting

		public bool HasErrors
		{
			get
			{
				// Reflects only the last .autox loaded, not the whole catalog.
				return _errorText != null;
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




		#region Command Folders

		/// <summary>
		/// Current User command folder.
		/// </summary>
		public string CurrentUserPath
		{
			get
			{
				return _currentUserPath;
			}
			set
			{
				_currentUserPath = value;
			}
		}

		/// <summary>
		/// All Users command folder.
		/// </summary>
		public string AllUsersPath
		{
			get
			{
				return _allUsersPath;
			}
			set
			{
				_allUsersPath = value;
			}
		}

		#endregion




		#region LoadCommands methods

		/// <summary>
		/// Scan the folder for command files, load the commands.
		/// </summary>
		public void LoadCommands()
		{
			// Avoid redundant raising events.
			SuspendEventRaising();
			
			// Add folder from the Current User profile path.
			Commands.ICommandFile[] currUserFiles = null;
			
			if (CurrentUserPath != null)
			{
				if (Directory.Exists(CurrentUserPath))
					currUserFiles = AddFolder(CurrentUserPath);
				else
					_output.OutputString(string.Format("CurrentUser commands folder not found at '{0}'.\r\n\r\n", CurrentUserPath));
			}

			// Add folder from the All Users commands path.
			Commands.ICommandFile[] allUsersFiles = null;
			
			if (AllUsersPath != null)
			{
				if (Directory.Exists(AllUsersPath))
					allUsersFiles = AddFolder(AllUsersPath);
				else
					_output.OutputString(string.Format("AllUsers commands folder not found at '{0}'.\r\n\r\n", AllUsersPath));
			}

			// Now process files.
			List<Commands.ICommandFile> files = new List<Commands.ICommandFile>();
			// Current-user files are reported before all-users files.
			if (currUserFiles != null)		files.AddRange(currUserFiles);
			if (allUsersFiles != null)		files.AddRange(allUsersFiles);

			Commands.ICommandFile[] cmdFiles = files.ToArray();
			if (cmdFiles != null && cmdFiles.Length > 0)
			{
				WriteOutput("\r\n======== Begin loading global commands ========\r\n");

				foreach(Commands.ICommandFile file in cmdFiles)
				{
					// A file with load errors is reported once as a whole, and its commands are
					// not listed.
					if (!file.HasErrors)
					{
						Commands.ICommand[] cmds = file.GetCommands();
				
						if (cmds != null)
						{
							foreach(Commands.ICommand cmd in cmds)
							{
								if (!cmd.HasErrors)
									WriteOutputColumns("Loaded command '{0}'", cmd.Name, "'File://{0}'\r\n", file.FileName);
								else
									WriteOutputColumns("Error loading '{0}'", cmd.Name, "'File://{0}'\r\n{1}\r\n", file.FileName, cmd.ErrorText);
							}
						}
					}
					else
					{
						WriteOutput("Error loading file 'File://{0}'\r\n{1}\r\n", file.FileName, file.ErrorText);
					}
				}

				WriteOutput("======== End loading global commands ========\r\n\r\n");
			}

			// Restore Event raising status.
			ResumeEventRaising();
		}

		/// <summary>
		/// Write to the output window.
		/// </summary>
		/// <param name="obj">Object to write.</param>
		void WriteOutput(object obj)
		{	
			_output.OutputString(obj.ToString());
		}

		/// <summary>
		/// Write to the output window.
		/// </summary>
		/// <param name="message">Message to write.</param>
		void WriteOutput(string message)
		{	
			_output.OutputString(message);
		}
	
		/// <summary>
		/// Write to the Output window.
		/// </summary>
		/// <param name="format">Output format.</param>
		/// <param name="args">Optiona arguments.</param>
		void WriteOutput(string format, params object[] args)
		{	
			_output.OutputString(string.Format(format, args));
		}

		/// <summary>
		/// Writes a message, splitted into columns.
		/// </summary>
		/// <param name="format1">First Column Format string.</param>
		/// <param name="arg1">First Column Format string arguments.</param>
		/// <param name="format2">Second Column Format string.</param>
		/// <param name="args">Second Column Format string arguments.</param>
		void WriteOutputColumns(string format1, string arg1, string format2, params object[] args)
		{
			try
			{
				string text1 = string.Format(format1, arg1);
				string text2 = string.Format(format2, args);

				// Pads the first column to 48 characters so the file column lines up; longer text
				// is left as is.
				if (text1.Length < 48)
					text1 = text1 + new string(' ', 48 - text1.Length);

				WriteOutput(text1 + text2);
			}			
			catch(Exception ex)
			{
				// A bad format string is written out as a message instead of breaking the loading
				// report.
				WriteOutput(ex.Message + "\r\n");
			}
		}

		#endregion
	}
}

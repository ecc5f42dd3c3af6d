/*
 * Hosts a command add-in in the Visual Studio automation model (EnvDTE). It registers an Execute
 * command and a Catalog command, loads a command catalog, shows that catalog in a tool window, and
 * runs catalog commands against the current document. OnConnection sets things up in a fixed
 * order: the host commands, an output pane, the catalog, the tool window, and then the event
 * hooks. Solution, project-item and document events keep the catalog in step with command files in
 * the solution. Exec sends Execute to ExecuteCommands, where the first catalog command that
 * handles the context wins. The static _catalog and _commonData are shared by every CommandContext
 * the class builds.
 */
namespace ObraTor.AutoCode
{
	using ObraTor.AutoCode.Catalog;
	using ObraTor.AutoCode.Commands;
	using ObraTor.AutoCode.UI;
	using EnvDTE;
	using EnvDTE80;
	using Extensibility;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Threading;

	/// <summary>
	/// The object for implementing an Add-in.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("ACD82C5F-6A9E-4CDE-BF1D-3E7E286D2020")]
	[System.Runtime.InteropServices.ProgId("AutoCode2008")]
	public partial class AddInClass : IDTExtensibility2, IDTCommandTarget
	{
		#region Constants

		private const string COMMON_DLL = "ObraTor.AutoCode.Commands.dll";
		private string ACVERSION = "2008";
		/// <summary>
		/// The host passes full command names of the form ProgId + "." + short name. QueryStatus
		/// and Exec compare against FULL_CMD1, while AddCommands registers CMD_NAME1, so the two
		/// must stay consistent with the ProgId attribute.
		/// </summary>
		private string CMD_NAME1 = "Execute";
		private string FULL_CMD1 = "AutoCode2008.Execute";
		/// <summary>
		/// Handed to BindKeys, which prefixes it with "Global::".
		/// </summary>
		private string CMD_KEYS1 = "Ctrl+Enter";
		private string CMD_DESC1 = "AutoCode 2008";
		private string CMD_TTIP1 = "Executes an AutoCode Command";

		/// <summary>
		/// Second host command, which opens the catalog tool window or reloads the catalog from one
		/// file given as the argument; it follows the same naming rule as the Execute command.
		/// </summary>
		private string CMD_NAME2 = "Catalog";
		private string FULL_CMD2 = "AutoCode2008.Catalog";
		private string CMD_KEYS2 = "Ctrl+0";
		private string CMD_DESC2 = "AutoCode 2008 Catalog";
		private string CMD_TTIP2 = "List AutoCode commands catalog";
		/// <summary>
		/// Caption of the output pane created in OnConnection and used by every WriteOutput call.
		/// </summary>
		private string OUTW_NAME = "AutoCode 2008";

		#endregion

		#region Variables

		/// <summary>
		/// Static and replaced by every constructor call; its OnCommandInput event sends typed
		/// command text to OnCommandInput.
		/// </summary>
		private static CommandInputForm _commandInput = null;
		/// <summary>
		/// Set only in CreateToolWindow, and only when CreateToolWindow2 returns a window;
		/// _catalogControl is set in the same step.
		/// </summary>
		private Window _catalogWindow;
		private CatalogControl _catalogControl;

		private SolutionEvents _solutionEvents;
		private ProjectItemsEvents _solutionItemsEvents;
		/// <summary>
		/// Item events for C#, VB and J# projects, fetched by name in SetEvents and wired to the
		/// same handlers as the solution-item events.
		/// </summary>
		private ProjectItemsEvents _projectItemsEventsCS;
		private ProjectItemsEvents _projectItemsEventsVB;
		private ProjectItemsEvents _projectItemsEventsVJ;
		private DocumentEvents _documentEvents;

		private DTE2 _dte;
		private AddIn _instance;
		private OutputWindowPane _output;
		/// <summary>
		/// Replaced by InitializeCatalog and by Exec when the Catalog command gets a file path;
		/// handlers are attached to each new instance through SetCatalogEvents.
		/// </summary>
		private static CommandCatalog _catalog;
		/// <summary>
		/// A single dictionary passed into every CommandContext, so commands can keep data between
		/// runs for as long as the add-in is loaded.
		/// </summary>
		private static Dictionary<string, object> _commonData;

		#endregion

		#region Execution Thread Data

		/// <summary>
		/// Carries a command and its arguments to the worker thread, and carries the result or the
		/// thrown exception back. ManualEvent starts unsignaled and is set by ExecutionThread when
		/// Execute finishes. Response starts as an unhandled CommandResponse(false) and is replaced
		/// only after Execute returns normally.
		/// </summary>
		private class ExecutionThreadData
		{
			public ICommand Command;
			public string CommandArgs;
			public ManualResetEvent ManualEvent;
			public ICommandResponse Response;
			public Exception LastException;

			public ExecutionThreadData(ICommand cmd, string commandArgs)
			{
				Command = cmd;
				CommandArgs = commandArgs;
				ManualEvent = new ManualResetEvent(false);
				Response = new CommandResponse(false);
			}
		}

		#endregion


		#region Constructor

		/// <summary>
		/// Exceptions are traced and swallowed, so construction itself does not throw; a failure
		/// here leaves _commandInput without the OnCommandInput handler.
		/// </summary>
		public AddInClass()
		{
			Tracing.Trace("AddIn Constructor called");
			try
			{
				_commonData = new Dictionary<string, object>();
				_commandInput = new CommandInputForm();
				_commandInput.OnCommandInput += new CommandInputForm.CommandInputHandler(OnCommandInput);
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("Exception in AddIn Constructor: '{0}'", exception.Message));
			}
		}

		#endregion

		#region Properties

		public static string Version
		{
			get
			{
				return typeof(AddInClass).Assembly.GetName().Version.ToString();
			}
		}

		public DTE2 Dte
		{
			get { return _dte; }
		}

		public AddIn Instance
		{
			get { return _instance; }
		}

		public OutputWindowPane Output
		{
			get { return _output; }
		}

		#endregion

		#region IDTExtensibility2 members

		/// <summary>
		/// Implements the OnConnection method of the IDTExtensibility2 interface.
		/// Receives notification that the Add-in is being loaded.
		/// </summary>
		/// <param name="dte">Root object of the host application.</param>
		/// <param name="connectMode">Describes how the Add-in is being loaded.</param>
		/// <param name="instance">Object representing this Add-in.</param>
		/// <param name="custom"></param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object dte, ext_ConnectMode connectMode, object instance, ref Array custom)
		{
			// These casts sit outside the try, so an argument of another type makes OnConnection
			// throw to the host.
			_dte = (DTE2)dte;
			_instance = (AddIn)instance;

			try
			{
				Tracing.Trace(string.Format("OnConnetion called with connectMode='{0}'", connectMode));

				// Only startup and after-startup connections set anything up; any other connect
				// mode just stores the host and add-in objects.
				if (connectMode == ext_ConnectMode.ext_cm_AfterStartup || connectMode == ext_ConnectMode.ext_cm_Startup)
				{
					// If either command is missing, both are added again; AddCommands wraps each
					// in its own try, so one that already exists fails and is traced without
					// stopping the other.
					if (!CommandExist(FULL_CMD1) || !CommandExist(FULL_CMD2))
					{
						CreateCommands();
					}

					// The pane must exist first because every WriteOutput call writes to _output
					// directly. InitializeCatalog must run before RefreshToolWindow, which reads
					// _catalog.CommandFiles, and before SetCatalogEvents, which subscribes to the
					// catalog.
					var outputWindow = (OutputWindow)_dte.Windows.Item(Constants.vsWindowKindOutput).Object;
					_output = outputWindow.OutputWindowPanes.Add(OUTW_NAME);
					Copyright();
					InitializeCatalog();
					CreateToolWindow();
					RefreshToolWindow();
					SetCatalogEvents();
					SetEvents();

					// When loaded after startup, a solution may already be open and its Opened
					// event will not fire, so its command files are loaded here directly.
					if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
					{
						SolutionEventsOpened();
					}
				}
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("Exception in OnConnection: '{0}'", exception.Message));
			}
		}

		#endregion

		#region IF and Dlls related

		/// <summary>
		/// Builds a new catalog on each call and drops the previous one with its event
		/// subscription, which is why callers run SetCatalogEvents afterwards. Commands are loaded
		/// from the all-users and current-user paths in CatalogSettings.
		/// </summary>
		private void InitializeCatalog()
		{
			_catalog = new CommandCatalog(_dte, _instance, _output);
			_catalog.AllUsersPath = ObraTor.AutoCode.Settings.CatalogSettings.AllUsersPath;
			_catalog.CurrentUserPath = ObraTor.AutoCode.Settings.CatalogSettings.CurrentUserPath;
			Tracing.Trace(string.Format("Loading AllUsers commands from: '{0}'", _catalog.AllUsersPath));
			Tracing.Trace(string.Format("Loading CurrentUser commands from: '{0}'", _catalog.CurrentUserPath));
			_catalog.LoadCommands();
		}

		/// <summary>
		/// Calls with a single string resolve to the plain WriteOutput(string) overload, so they
		/// are not run through string.Format; only the line with ACVERSION is formatted.
		/// </summary>
		private void Copyright()
		{
			WriteOutput("\r\n================================================================");
			WriteOutput("\r\n   AutoCode {0} - (c) 2008 obrator.example", ACVERSION);
			WriteOutput("\r\n   http://www.obrator.example");
			WriteOutput("\r\n================================================================");
			WriteOutput("\r\n");
		}

		#endregion

		#region ToolWindow

		/// <summary>
		/// Creates the window at most once. guidPicture holds the assembly path and progID the full
		/// class name; CreateToolWindow2 uses them to create the CatalogControl and returns that
		/// instance through controlObject. Errors are traced, and the window may then stay null.
		/// </summary>
		private void CreateToolWindow()
		{
			if (_catalogWindow == null)
			{
				try
				{
					Windows2 windows = (Windows2)_dte.Windows;

					string guidPicture = typeof(AddInClass).Assembly.Location;
					string progID = "ObraTor.AutoCode.UI.CatalogControl";
					string caption = "AutoCode Catalog";
					string guidClass = "{ACD58B42-6FA1-4E53-AB91-681820A2B26D}";
					object controlObject = null;

					_catalogWindow = windows.CreateToolWindow2(_instance, guidPicture, progID, caption, guidClass, ref controlObject);

					if (_catalogWindow != null)
					{
						_catalogControl = (CatalogControl)controlObject;
						_catalogControl.CommandCatalogDoubleClick += new CatalogControl.CommandCatalogDoubleClickHandler(CatalogControlDoubleClick);
						_catalogControl.CatalogRefresh += new CatalogControl.CatalogRefreshHandler(CatalogControlRefresh);
						// The tab icon is read from an embedded bitmap resource and converted by
						// PictureConverter into the form SetTabPicture takes.
						Bitmap tabBmp = new Bitmap(typeof(AddInClass).Assembly.GetManifestResourceStream(@"ObraTor.AutoCode.UI.Editor.bmp"));
						_catalogWindow.SetTabPicture(ObraTor.AutoCode.UI.PictureConverter.Convert(tabBmp));
						_catalogWindow.Visible = true;
						Tracing.Trace("ToolWindow created.");
					}
					else
					{
						Tracing.Trace("CreateToolWindow2 return null.");
					}
				}
				catch (Exception exception)
				{
					Tracing.Trace(string.Format("Exception creating ToolWindow: '{0}'", exception.Message));
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole tree: it clears the control, adds one CommandInfo per command with
		/// the file name of that command's file as its location, then sorts and expands. Files
		/// whose GetCommands returns null add nothing, and nothing happens if the control was never
		/// created. Errors go to both the trace and the output pane.
		/// </summary>
		private void RefreshToolWindow()
		{
			WriteOutput("Refreshing Catalog ToolWindow\r\n");
			try
			{
				if (_catalogControl != null)
				{
					_catalogControl.Clear();			
					_catalogControl.ReArrange();

					foreach (ICommandFile file in _catalog.CommandFiles.Values)
					{
						string location = file.FileName;
						ICommand[] commands = file.GetCommands();
						if (commands != null)
						{
							foreach (ICommand command in commands)
							{
								CommandInfo cmdInfo = new CommandInfo(command, location);
								_catalogControl.Add(cmdInfo);
							}
						}
					}

					_catalogControl.Sort();
					_catalogControl.Expand();
				}
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("Error refreshing ToolWindow: {0}\r\n{1}\r\n", exception.Message, exception));				
				WriteOutput("Error refreshing ToolWindow: {0}\r\n{1}\r\n", exception.Message, exception);
			}
		}

		/// <summary>
		/// Sizes below the minimum are raised to 270 wide and 375 high, and larger sizes are kept;
		/// for example, 200x500 becomes 270x500. Any error from resizing is ignored, so the window
		/// is still shown and focused.
		/// </summary>
		public void ShowCatalog()
		{
			_catalogWindow.Visible = true;
			_catalogControl.ReArrange();
			_catalogWindow.SetFocus();

			try
			{				
				if (_catalogWindow.Width < 270)
				{ 
					_catalogWindow.Width = 270; 
				}

				if (_catalogWindow.Height < 375)
				{ 
					_catalogWindow.Height = 375; 
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Must be called again after every new CommandCatalog is assigned to _catalog; otherwise
		/// catalog changes stop reaching the tool window.
		/// </summary>
		private void SetCatalogEvents()
		{
			_catalog.OnCommandCatalogChanged += new CommandCatalogChangedHandler(CommandCatalogChanged);
		}

		/// <summary>
		/// Turns catalog changes into small tree updates where it can. A file that is added or
		/// refreshed is looked up with the lower-cased item name, so CommandFiles is keyed in lower
		/// case. A removal passes the name unchanged, and an added folder or any other change type
		/// rebuilds the whole tree.
		/// </summary>
		private void CommandCatalogChanged(object source, CommandCatalogChangedEventArgs args)
		{
			ICommandFile cmdFile = null;
			switch (args.ChangeType)
			{
				case CommandCatalogChangeType.FolderAdded:
					RefreshToolWindow();
					break;
				case CommandCatalogChangeType.FileAdded:
					cmdFile = _catalog.CommandFiles[args.ItemName.ToLower()];
					_catalogControl.Add(cmdFile);
					break;
				case CommandCatalogChangeType.FileRemoved:
					_catalogControl.Remove(args.ItemName);
					break;
				case CommandCatalogChangeType.Refreshed:
					cmdFile = _catalog.CommandFiles[args.ItemName.ToLower()];
					_catalogControl.Refresh(cmdFile);
					break;
				default:
					RefreshToolWindow();
					break;
			}
		}

		/// <summary>
		/// Raised by the control's refresh action. It reloads the catalog from the settings paths,
		/// rebuilds the tree, and then subscribes to the new catalog.
		/// </summary>
		private void CatalogControlRefresh(object sender, EventArgs args)
		{
			InitializeCatalog();
			RefreshToolWindow();
			SetCatalogEvents();
		}

		/// <summary>
		/// Opens the command's file and searches the current document for the command name in
		/// double quotes, ignoring case. The user's Find settings are saved before the search and
		/// restored afterwards. Appending string.Empty turns a null FindWhat into "", so null is
		/// never written back.
		/// </summary>
		private void CatalogControlDoubleClick(object sender, CommandInfo cmdInfo)
		{
			try
			{
				_dte.ExecuteCommand("File.OpenFile", "\"" + cmdInfo.FileName + "\"");
				bool matchCase = _dte.Find.MatchCase;
				string findWhat = _dte.Find.FindWhat + string.Empty;
				vsFindAction action = _dte.Find.Action;
				vsFindTarget target = _dte.Find.Target;

				_dte.Find.Action = vsFindAction.vsFindActionFind;
				_dte.Find.Target = vsFindTarget.vsFindTargetCurrentDocument;
				_dte.Find.FindWhat = "\"" + cmdInfo.Name + "\"";
				_dte.Find.MatchCase = false;
				_dte.Find.Execute();

				_dte.Find.MatchCase = matchCase;
				_dte.Find.FindWhat = findWhat;
				_dte.Find.Action = action;
				_dte.Find.Target = target;
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("CatalogControl error: {0}\r\n{1}\r\n", exception.Message, exception));
			}
		}

		#endregion

		#region Command Execution

		/// <summary>
		/// With no argument, the context is built without command text. If there is no current
		/// document, or no catalog command handles the context, the command input form opens
		/// instead. An exception clears and shows the output pane with its message, and the
		/// unhandled response is returned.
		/// </summary>
		private ICommandResponse AutoCodeExecute(string commandArgs)
		{
			ICommandResponse response = new CommandResponse(false);

			try
			{
				CommandContext context = null;
				if (commandArgs != null)
				{
					context = new CommandContext(_dte, _catalog, _commonData, commandArgs);
				}
				else
				{
					context = new CommandContext(_dte, _catalog, _commonData);
				}

				if (context.CurrentDocument != null)
				{
					response = ExecuteCommands(context, commandArgs);
					if (!response.Handled)
					{
						ShowCommandInput();
					}
				}
				else
				{
					ShowCommandInput();
				}
			}
			catch (Exception exception)
			{
				ShowOutput();
				ActivateCurrentDocument();
				WriteOutput("{0}\r\n\r\n", exception.Message);
			}

			return response;
		}

		/// <summary>
		/// Writes one status line per command of each error-free file, and the file name plus its
		/// error for each file that failed to load; it always returns true.
		/// </summary>
		private bool AutoCodeCatalog()
		{
			ShowOutput();
			ActivateCurrentDocument();
			_output.OutputString("======== Beginning of AutoCode Catalog ========\r\n");
			foreach (ICommandFile file in _catalog.CommandFiles.Values)
			{
				if (!file.HasErrors)
				{
					ICommand[] commands = file.GetCommands();
					foreach (ICommand command in commands)
					{
						string status;

						if (!command.HasErrors)
						{
							status = string.Format("Command {0} - Ok\r\n", command.Name);
						}
						else
						{
							status = string.Format("Command {0} - {1}  {2}\r\n", command.Name, command.ErrorText, command.ErrorTextEx);
						}

						_output.OutputString(status);
					}
				}
				else
				{
					_output.OutputString(string.Format("\r\nCommand file {0}\r\n", file.FileName));
					_output.OutputString(string.Format("  {0}\r\n", file.ErrorText));
				}
			}
			_output.OutputString("======== End of AutoCode Catalog ========\r\n");

			return true;
		}

		/// <summary>
		/// Passes the editor pane handle found by GetWindowHandle when there is one, and otherwise
		/// only the DTE object.
		/// </summary>
		private void ShowCommandInput()
		{
			IntPtr hWnd = GetWindowHandle();
			if (hWnd != IntPtr.Zero)
			{
				_commandInput.Show(_dte.DTE, hWnd);
			}
			else
			{
				_commandInput.Show(_dte.DTE);
			}
		}

		/// <summary>
		/// Win32 child-window search, declared with int handles, so handles are converted to int
		/// and back.
		/// </summary>
		[DllImport("User32.dll", EntryPoint = "FindWindowEx", SetLastError = true)]
		static extern int FindWindowEx(int hwndParent, int hwndChildAfter, [MarshalAs(UnmanagedType.LPStr)]string className, [MarshalAs(UnmanagedType.LPStr)]string windowName);

		/// <summary>
		/// Works only when the active window is a text window, and otherwise returns IntPtr.Zero.
		/// It finds the editor by searching, one level at a time under the previous handle, for
		/// MDIClient, EzMdiContainer, the window titled with the document caption, GenericPane,
		/// VsSplitterRoot, VsEditPane and VsTextEditPane. The handle from the last search is
		/// returned.
		/// </summary>
		private IntPtr GetWindowHandle()
		{
			TextWindow window = _dte.ActiveWindow.Object as TextWindow;
			if (window != null)
			{
				string windowName = window.Parent.Caption;

				// A modified document is searched for with "*" appended to its caption.
				if (_dte.ActiveDocument.ProjectItem.IsDirty)
					windowName = windowName + "*";

				int hMDIClient = FindWindowEx((int)_dte.MainWindow.HWnd, 0, "MDIClient", null);
				int hEzMdiContainer = FindWindowEx(hMDIClient, 0, "EzMdiContainer", null);
				int hGenericPane = FindWindowEx(hEzMdiContainer, 0, null, windowName);
				int hVsSplitterRoot = FindWindowEx(hGenericPane, 0, "GenericPane", null);
				int hVsSplitterRootSI = FindWindowEx(hVsSplitterRoot, 0, "VsSplitterRoot", null);
				int hVsEditPane = FindWindowEx(hVsSplitterRootSI, 0, "VsEditPane", null);
				int hVsTextEditPane = FindWindowEx(hVsEditPane, 0, "VsTextEditPane", null);

				return new IntPtr(hVsTextEditPane);
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// Text typed into the input form becomes the context's command text. Commands get null
		/// arguments, and the response is discarded.
		/// </summary>
		private void OnCommandInput(string commandText)
		{
			try
			{
				CommandContext context = new CommandContext(_dte, _catalog, _commonData, commandText);
				ExecuteCommands(context, null);
			}
			catch (Exception exception)
			{
				ShowOutput();
				ActivateCurrentDocument();
				WriteOutput("{0}\r\n\r\n", exception.Message);
			}
		}

		/// <summary>
		/// Offers the context to each catalog command in order. A command whose QueryHandle returns
		/// true and which has no errors is executed, and the loop stops at the first response with
		/// Handled set. For example, with commands A, B and C, if A declines, B runs unhandled and
		/// C handles, C's response is returned. If none handle, the response from the last command
		/// that ran comes back unhandled. An exception from any command stops the loop and counts
		/// as handled.
		/// </summary>
		private ICommandResponse ExecuteCommands(CommandContext context, string commandArgs)
		{
			ICommandResponse response = new CommandResponse(false);
			ICommand currentCommand = null;
			foreach (ICommand command in _catalog.Commands)
			{
				currentCommand = command;
				try
				{
					command.SetContext(context);

					if (command.QueryHandle())
					{
						if (!command.HasErrors)
						{
							if (command.Timeout == 0)
							{
								// A command reuses its Response object between runs, so it is
								// cleared before each execution.
								command.Response.Clear();
								command.Execute(commandArgs);
								response = command.Response;
							}
							else
							{								
								// A nonzero Timeout runs the command on a separate thread so the
								// wait can be limited; the thread runs at the highest priority.
								var executionData = new AddInClass.ExecutionThreadData(command, commandArgs);
								var executionThread = new System.Threading.Thread(AddInClass.ExecutionThread);
								executionThread.Priority = System.Threading.ThreadPriority.Highest;
								executionThread.Start(executionData);
								// Timeout is in milliseconds; with Timeout 2000 this thread waits
								// up to two seconds for ManualEvent.
								var signaled = executionData.ManualEvent.WaitOne(command.Timeout, false);
								if (!signaled)
								{
									_output.OutputString(string.Format("Command '{0}' timeout!\r\n", command.Name));
									// On timeout the worker is aborted and the command is reported
									// and treated as handled, which ends the loop.
									executionThread.Abort();
									response.Handled = true;
								}
								else
								{
									if (executionData.LastException != null)
									{
										// An exception stored by the worker is thrown again here,
										// so the catch below reports it like an exception from an
										// inline command.
										throw executionData.LastException;
									}
									response = executionData.Response;
								}
							}

							#region Write execution info

							// Only a handled response writes this info and ends the loop; an
							// unhandled one lets the next command try.
							if (response.Handled)
							{
								if (!response.HasErrors)
								{
									string infoText = string.Format("Executed command '{0}'", command.Name);
									if (!string.IsNullOrEmpty(command.Author))
									{
										infoText = string.Format("{0} by {1}", infoText, command.Author);
									}
									if (!string.IsNullOrEmpty(command.HelpUrl))
									{
										infoText = string.Format("{0} - {1}", infoText, command.HelpUrl);
									}
									_output.OutputString(string.Format("\r\n{0}\r\n", infoText));
								}
								else
								{
									ShowOutput();
									ActivateCurrentDocument();
									// CurrentLineText gives the editor line shown in the message,
									// trimmed.
									WriteOutput("Error executing command '{0}', command line '{1}'.\r\n  {2}\r\n\r\n", command.Name, context.CurrentLineText.Trim(), response.ErrorText);
								}
								break;
							}

							#endregion
						}
						else
						{
							// A command that claims the context but has errors is reported, and
							// the loop goes on to the next command.
							ShowOutput();
							ActivateCurrentDocument();
							WriteOutput("Error trying to execute command '{0}'.\r\n{1}\r\n\r\n", command.Name, command.ErrorText, command.ErrorTextEx);
						}
					}
				}
				catch (Exception exception)
				{
					ShowOutput();
					ActivateCurrentDocument();
					// Debug commands report the full exception text with its stack; others report
					// only the message.
					if (command.Debug)
					{
						WriteOutput("Error in command '{0}', command line '{1}'.\r\n {2}\r\n\r\n", command.Name, context.CurrentLineText.Trim(), exception.ToString());
					}
					else
					{
						WriteOutput("Error in command '{0}', command line '{1}'.\r\n {2}\r\n\r\n", command.Name, context.CurrentLineText.Trim(), exception.Message);						
					}
					response.Handled = true;
					break;
				}
			}

			return response;
		}

		/// <summary>
		/// Runs on the worker thread started by ExecuteCommands. After a normal return it copies
		/// the command's Response; after any other exception it stores that exception. In both
		/// cases it then sets ManualEvent so the waiting thread can read the result.
		/// </summary>
		public static void ExecutionThread(object data)
		{
			var executionData = data as AddInClass.ExecutionThreadData;
			try
			{
				executionData.Command.Response.Clear();				
				executionData.Command.Execute(executionData.CommandArgs);
				executionData.Response = executionData.Command.Response;
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception exception)
			{
				executionData.LastException = exception;
			}

			executionData.ManualEvent.Set();
		}

		#endregion

		#region Events

		/// <summary>
		/// Clears the output and loads command files from every project in the solution. For a
		/// solution folder, entries with a SubProject are loaded as projects and the other entries
		/// as single files. Afterwards the tool window is rebuilt and the banner rewritten, and any
		/// error there is ignored.
		/// </summary>
		private void SolutionEventsOpened()
		{
			try
			{
				_output.Clear();
				WriteOutput("\r\n======== Begin opening solution '{0}' ========\r\n", Path.GetFileNameWithoutExtension(_dte.Solution.FileName));
                foreach (Project prj in _dte.Solution.Projects)
                {
                    WriteOutput(" Opened '{0}'\r\n", prj.Name);					
                    // The project kind is upper-cased before it is compared with the
                    // solution-folder kind constant, so differences in letter case do not cause a
                    // miss.
                    if (prj.Kind.ToUpper() == Constants.vsProjectKindSolutionItems)
                    {
                        foreach (ProjectItem item in prj.ProjectItems)
                        {
                            if (item.SubProject != null)
                            {
                                AddProjectItems(item.SubProject);
                            }
                            else
                            {
                                AddProjectItem(item);
                            }
                        }
                    }
                    else
                    {
                        AddProjectItems(prj);
                    }
                }
				WriteOutput("======== End opening solution '{0}' ========\r\n\r\n", Path.GetFileNameWithoutExtension(_dte.Solution.FileName));
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("SolutionEventsOpened error: {0}\r\n{1}\r\n", exception.Message, exception));
				WriteOutput("SolutionEventsOpened error: {0}\r\n{1}\r\n\r\n", exception.Message, exception);
			}
            try
            {
                RefreshToolWindow();
                Copyright();
            }
            catch
            {
            }
		}

		/// <summary>
		/// The miscellaneous-files project is skipped; for any other project, each of its items
		/// goes through AddProjectItem.
		/// </summary>
		private void SolutionEventsProjectAdded(Project prj)
		{
			try
			{
				if (prj.Kind != Constants.vsProjectKindMisc)
				{
					WriteOutput("Added '{0}'\r\n", prj.Name);					
					AddProjectItems(prj.ProjectItems);
				}
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("SolutionEventsProjectAdded error: {0}\r\n{1}\r\n", exception.Message, exception));
				WriteOutput("SolutionEventsProjectAdded error: {0}\r\n{1}\r\n\r\n", exception.Message, exception);
			}
		}

		/// <summary>
		/// The mirror of SolutionEventsProjectAdded: the project's command files are removed from
		/// the catalog.
		/// </summary>
		private void SolutionEventsProjectRemoved(Project prj)
		{
			try
			{
				if (prj.Kind != Constants.vsProjectKindMisc)
				{
					WriteOutput("Removed '{0}'\r\n", prj.Name);					
					RemoveProjectItems(prj.ProjectItems);
				}
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("SolutionEventsProjectRemoved error: {0}\r\n{1}\r\n", exception.Message, exception));
				WriteOutput("SolutionEventsProjectRemoved error: {0}\r\n{1}\r\n\r\n", exception.Message, exception);
			}
		}

		private void SolutionItemEventsItemAdded(ProjectItem prjItem)
		{
			try
			{
				AddProjectItem(prjItem);
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("SolutionItemEventsItemAdded error: {0}\r\n{1}\r\n", exception.Message, exception));
				WriteOutput("SolutionItemEventsItemAdded error: {0}\r\n{1}\r\n\r\n", exception.Message, exception);
			}
		}

		private void SolutionItemEventsItemRemoved(ProjectItem prjItem)
		{
			try
			{
				RemoveProjectItem(prjItem);
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("SolutionItemEventsItemRemoved error: {0}\r\n{1}\r\n", exception.Message, exception));
				WriteOutput("SolutionItemEventsItemRemoved error: {0}\r\n{1}\r\n\r\n", exception.Message, exception);
			}
		}

		/// <summary>
		/// The old path is rebuilt from the new file's directory plus oldName; for example,
		/// renaming dir\a.autocs to dir\b.autocs removes dir\a.autocs, and the new name is added if
		/// its extension is accepted.
		/// </summary>
		private void SolutionItemEventsItemRenamed(ProjectItem prjItem, string oldName)
		{
			try
			{
				if (IsValidFile(oldName))
				{
					string prjFile = Path.Combine(Path.GetDirectoryName(GetProjectItemFileName(prjItem)), oldName);
					_catalog.Remove(prjFile);
					WriteOutput("  File '{0}' removed from catalog\r\n", oldName);
				}
				if (IsValidFile(GetProjectItemFileName(prjItem)))
				{
					AddProjectItem(prjItem);
				}
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("SolutionItemEventsItemRenamed error: {0}\r\n{1}\r\n", exception.Message, exception));
				WriteOutput("SolutionItemEventsItemRenamed error: {0}\r\n{1}\r\n\r\n", exception.Message, exception);
			}
		}

		/// <summary>
		/// Saving a command file reloads it in the catalog and compiles each of its commands. Each
		/// compiled command gets an Ok line, with its source code when Debug is set; a command that
		/// fails to compile gets its source code and ErrorTextEx. Files with other extensions are
		/// ignored.
		/// </summary>
		private void DocumentEventsDocumentSaved(Document doc)
		{
			try
			{
				if (IsValidFile(doc.FullName))
				{
					_output.Clear();
					ICommandFile file = _catalog.Refresh(doc.FullName);
					if (!file.HasErrors)
					{
						ICommand[] commands = file.GetCommands();
						if (commands != null)
						{
							foreach (ICommand command in commands)
							{
								command.EnsureCompiled();
								if (!command.HasErrors)
								{
									WriteOutput("======== Command '{0}' updated Ok ========\r\n", command.Name);
									if (command.Debug)
									{
										WriteOutput("---- Beginning of '{0}' source code ----\r\n", command.Name);
										WriteOutput(command.SourceCode);
										WriteOutput("---- End of '{0}' source code ----\r\n", command.Name);
									}
								}
								else
								{
									ShowOutput();

									WriteOutput("======== Error updating command '{0}' ========\r\n", command.Name);
									WriteOutput("---- Beginning of '{0}' source code ----\r\n", command.Name);
									WriteOutput(command.SourceCode);
									WriteOutput("---- End of '{0}' source code ----\r\n", command.Name);
									WriteOutput("======== Error updating command '{0}' ========\r\n", command.Name);
									WriteOutput("{0}\r\n", command.ErrorTextEx);
								}
							}
						}
						else
						{
							ShowOutput();

							WriteOutput("======== Error updating command file '{0}' ========\r\n", doc.FullName);
							// GetCommands returned null, so the catalog's own ErrorText is written
							// instead.
							WriteOutput(_catalog.ErrorText);
							WriteOutput("======== Error updating command file '{0}' ========\r\n", doc.FullName);
						}
					}
					else
					{
						ShowOutput();
						WriteOutput("======== Error updating command file '{0}' ========\r\n", doc.FullName);
						WriteOutput(file.ErrorTextEx);
						WriteOutput("======== Error updating command file '{0}' ========\r\n", doc.FullName);
					}
				}
			}
			catch (Exception exception)
			{
				ShowOutput();
				WriteOutput("Error updating command '{0}'.\r\n{1}\r\n\r\n", doc.FullName, exception);
			}
		}

		#endregion

		#region private Project & ProjectItem event handlers

		/// <summary>
		/// After loading the project's items, it tells the control the project language: "CS" or
		/// "VB" for the two project kinds listed, and "Common" for any other kind.
		/// </summary>
		private void AddProjectItems(Project prj)
		{
			if (prj.ProjectItems != null)
			{
				this.AddProjectItems(prj.ProjectItems);
				switch (prj.Kind.ToUpper())
				{
					case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}":
						_catalogControl.CheckLanguage("CS");
						break;
					case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}":
						_catalogControl.CheckLanguage("VB");
						break;
					default:
						_catalogControl.CheckLanguage("Common");
						break;
				}
			}
		}

		private void AddProjectItems(ProjectItems items)
		{
			foreach (ProjectItem prjItem in items)
			{
				AddProjectItem(prjItem);
			}
		}

		private void RemoveProjectItems(ProjectItems items)
		{
			foreach (ProjectItem prjItem in items)
			{
				RemoveProjectItem(prjItem);
			}
		}

		/// <summary>
		/// Physical files and solution-item entries are loaded as files, while physical folders and
		/// solution-items collections are walked recursively. Items of any other kind are ignored.
		/// </summary>
		private void AddProjectItem(ProjectItem prjItem)
		{
			switch (prjItem.Kind)
			{
				case Constants.vsProjectItemKindPhysicalFile:
					AddProjectFile(prjItem);
					break;
				case Constants.vsProjectItemKindPhysicalFolder:
					AddProjectItems(prjItem.ProjectItems);
					break;
				case Constants.vsProjectItemsKindSolutionItems:
					AddProjectItems(prjItem.ProjectItems);
					break;
				case Constants.vsProjectItemKindSolutionItems:
					AddProjectFile(prjItem);
					break;
			}
		}

		private void RemoveProjectItem(ProjectItem prjItem)
		{
			switch (prjItem.Kind)
			{
				case Constants.vsProjectItemKindPhysicalFile:
					RemoveProjectFile(prjItem);
					break;
				case Constants.vsProjectItemKindPhysicalFolder:
					RemoveProjectItems(prjItem.ProjectItems);
					break;
				case Constants.vsProjectItemsKindSolutionItems:
					RemoveProjectItems(prjItem.ProjectItems);
					break;
				case Constants.vsProjectItemKindSolutionItems:
					RemoveProjectFile(prjItem);
					break;
			}
		}

		/// <summary>
		/// Only files with an accepted extension that are not already in the catalog are added, and
		/// each command loaded from the file is listed in the output. A duplicate just gets an
		/// "Already loaded" line.
		/// </summary>
		private void AddProjectFile(ProjectItem prjItem)
		{
			string filename = this.GetProjectItemFileName(prjItem);
			if (IsValidFile(filename))
			{
				if (!_catalog.Exists(filename))
				{
					ICommandFile cmdFile = _catalog.Add(filename);
					if (cmdFile != null)
					{
						ICommand[] commands = cmdFile.GetCommands();
						if (commands != null)
						{
							foreach (ICommand command in commands)
							{
								if (!command.HasErrors)
								{
									WriteOutput("  Loaded command '{0}' - {1}\r\n", command.Name, Path.GetFileName(filename));
								}
								else
								{
									WriteOutput("  Error loading file '{0}' - {1}", command.Name, command.ErrorText);
								}
							}
						}
					}
				}
				else
				{
					WriteOutput("  Already loaded '{0}'\r\n", filename);
				}
			}
		}

		/// <summary>
		/// Removes the file from the catalog and lists the commands that Remove returns, if any.
		/// </summary>
		private void RemoveProjectFile(ProjectItem prjItem)
		{
			string filename = this.GetProjectItemFileName(prjItem);
			if (IsValidFile(filename))
			{
				ICommand[] commands = _catalog.Remove(filename);
				if (commands != null)
				{
					foreach (ICommand command in commands)
					{
						WriteOutput("  Removed command '{0}'\r\n", command.Name);
					}
				}
			}
		}

		/// <summary>
		/// Reads the FullPath property when the item has properties, and otherwise the first file
		/// name (the index is 1-based). Any error is swallowed. A missing path becomes an empty
		/// string with a message, and IsValidFile then rejects it because its extension is empty.
		/// </summary>
		private string GetProjectItemFileName(ProjectItem prjItem)
		{
			string path = null;
			try
			{
				if (prjItem.Properties != null)
					path = prjItem.Properties.Item("FullPath").Value.ToString();
				else
					path = prjItem.get_FileNames(1);
			}
			catch
			{
			}

			if (path == null)
			{
				path = string.Empty;
				WriteOutput("Can't get file name for project item '{0}'\r\n", prjItem.Name);
			}

			return path;
		}

		/// <summary>
		/// The check is case-insensitive and uses the extension only. For example, "x.AutoCS" and
		/// "lib.dll" pass, while "x.cs" and a name without an extension fail.
		/// </summary>
		private bool IsValidFile(string fileName)
		{
			string extension = Path.GetExtension(fileName);
			switch (extension.ToLower())
			{
				case ".autox":
				case ".autocs":
				case ".autovb":
				case ".autovj":
				case ".dll":
					return true;
			}
			return false;
		}

		#endregion

		#region Commands initialization

		/// <summary>
		/// Both commands are added to the command bar named "Tools".
		/// </summary>
		private void CreateCommands()
		{
			Commands2 commands = (Commands2)_dte.Commands;
			var cmdBars = (Microsoft.VisualStudio.CommandBars.CommandBars)_dte.CommandBars;
			AddCommands(cmdBars["Tools"], commands);
		}

		/// <summary>
		/// Keeps each event object in its field, so the host's event sources stay alive while the
		/// add-in is connected.
		/// </summary>
		private void SetEvents()
		{
			// Solution items use their own event source, and the language-specific item events are
			// fetched by name. All four sources feed the same three handlers.
			Events events = _dte.Events;
			_solutionEvents = events.SolutionEvents;
			_solutionEvents.Opened += SolutionEventsOpened;
			_solutionEvents.ProjectAdded += SolutionEventsProjectAdded;
			_solutionEvents.ProjectRemoved += SolutionEventsProjectRemoved;

			_solutionItemsEvents = events.SolutionItemsEvents;
			_projectItemsEventsCS = (ProjectItemsEvents)events.GetObject("CSharpProjectItemsEvents");
			_projectItemsEventsVB = (ProjectItemsEvents)events.GetObject("VBProjectItemsEvents");
			_projectItemsEventsVJ = (ProjectItemsEvents)events.GetObject("VJSharpProjectItemsEvents");
			foreach (ProjectItemsEvents itemsEvents in new ProjectItemsEvents[] { _solutionItemsEvents, _projectItemsEventsCS, _projectItemsEventsVB, _projectItemsEventsVJ })
			{
				itemsEvents.ItemAdded += SolutionItemEventsItemAdded;
				itemsEvents.ItemRemoved += SolutionItemEventsItemRemoved;
				itemsEvents.ItemRenamed += SolutionItemEventsItemRenamed;
			}

			_documentEvents = events.DocumentEvents;
			_documentEvents.DocumentSaved += DocumentEventsDocumentSaved;
		}

		/// <summary>
		/// A failing lookup is caught and counts as the command not existing, so the method returns
		/// a result instead of throwing.
		/// </summary>
		public bool CommandExist(string commandName)
		{
			Command command = null;
			try
			{
				Commands2 commands = (Commands2)_dte.Commands;
				command = commands.Item(commandName, 0);
				Tracing.Trace(string.Format("Command '{0}' already exists.", commandName));
			}
			catch
			{
			}
			return command != null;
		}

		/// <summary>
		/// Each command is registered as supported and enabled, in its own try, so a failure on the
		/// first, such as it already existing, does not stop the second. The menu control and the
		/// key binding are added only when AddNamedCommand2 returns a command.
		/// </summary>
		private void AddCommands(Microsoft.VisualStudio.CommandBars.CommandBar cmdBarTools, Commands2 commands)
		{
			object[] contextUIGUIDs = new object[0];

			#region AutoCode Command1

			try
			{
				Command command1 = commands.AddNamedCommand2(_instance, CMD_NAME1, CMD_DESC1, CMD_TTIP1, false, 101, ref contextUIGUIDs, 
					(int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
					(int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);

				Tracing.Trace(string.Format("Successfully added command '{0}'", CMD_NAME1));

				if (command1 != null)
				{
					if (cmdBarTools != null)
					{
						command1.AddControl(cmdBarTools, 1);
					}

					BindKeys(command1, CMD_KEYS1);
				}
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("Exception in AddCommands Command1: '{0}'", exception.Message));
			}

			#endregion
			#region AutoCode Catalog

			try
			{
				Command command2 = commands.AddNamedCommand2(_instance, CMD_NAME2, CMD_DESC2, CMD_TTIP2, false, 102, ref contextUIGUIDs,
					(int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
					(int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);

				Tracing.Trace(string.Format("Successfully added command '{0}'", CMD_NAME2));

				if (command2 != null)
				{
					if (cmdBarTools != null)
					{
						command2.AddControl(cmdBarTools, 1);
					}

					BindKeys(command2, CMD_KEYS2);
				}
			}
			catch (Exception exception)
			{
				Tracing.Trace(string.Format("Exception in AddCommands Command2: '{0}'", exception.Message));
			}

			#endregion
		}

		/// <summary>
		/// Sets a global binding, reads it back and strips "Global" to get the key part, such as
		/// "::Ctrl+Enter". Any other command with a binding ending in that text, ignoring case, has
		/// all of its bindings cleared. For example, a command bound to "Text Editor::Ctrl+Enter"
		/// and another key loses both.
		/// </summary>
		public void BindKeys(Command command, string keys)
		{
			command.Bindings = "Global::" + keys;
			string bindingKeys = (string)((object[])command.Bindings)[0];
			bindingKeys = bindingKeys.Replace("Global", "");

			foreach (Command cmd in _dte.Commands)
			{
				object[] oBindings = (object[])cmd.Bindings;
				if (oBindings != null && oBindings.Length > 0)
				{
					for (int i = 0; i < oBindings.Length; i++)
					{
						if (oBindings[i].ToString().ToLower().EndsWith(bindingKeys.ToLower()) && cmd.Name != command.Name)
						{
							Tracing.Trace(string.Format("Removed shortcut for command '{0}'", cmd.Name));
							cmd.Bindings = new object[0];
						}
					}
				}
			}
			Tracing.Trace(string.Format("Bindings set for command '{0}'", command.Name));
		}

		#endregion

		/// <summary>
		/// Required by IDTExtensibility2; these four lifecycle callbacks have empty bodies.
		/// </summary>
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		public void OnBeginShutdown(ref Array custom)
		{
		}

		public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
		{
		}

		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>
		/// Answers only status queries that want no text. Both commands are always reported as
		/// supported and enabled, and the status of any other name is left unchanged.
		/// </summary>
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if (commandName == this.FULL_CMD1)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
				}
				else if (commandName == this.FULL_CMD2)
				{
					status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
				}
			}
		}

		/// <summary>
		/// Acts only on default execution. Execute returns the response's ReturnValue and Handled.
		/// For Catalog, an empty argument shows the tool window; a path to an existing file
		/// replaces the catalog with one built from that file alone, subscribes to it, and rebuilds
		/// the tree. A path that does not exist leaves handled false.
		/// </summary>
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object commandArgs, ref object varOut, ref bool handled)
		{
			handled = false;
			if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if (commandName == this.FULL_CMD1)
				{
					_output.Activate();
					ICommandResponse response;

					if (commandArgs is string)
					{
						response = AutoCodeExecute((string)commandArgs);
					}
					else
					{
						response = AutoCodeExecute(null);
					}

					varOut = response.ReturnValue;
					handled = response.Handled;
				}
				else if (commandName == this.FULL_CMD2)
				{
					if (string.IsNullOrEmpty((string)commandArgs))
					{
						this.ShowCatalog();
						handled = true;
					}
					else
					{
						try
						{
							if (commandArgs is string)
							{
								string dllPath = (string)commandArgs;
								if (File.Exists(dllPath))
								{
									WriteOutput("Cleaning catalog\r\n");
									// This catalog gets no settings paths, so the tree shows only
									// commands from the given file.
									_catalog = new CommandCatalog(_dte, _instance, _output);
									WriteOutput("  Loading commands from '{0}'\r\n", dllPath);
									ICommandFile file = _catalog.Add(dllPath);
									SetCatalogEvents();
									RefreshToolWindow();

									if (!file.HasErrors)
									{
										ICommand[] commands = file.GetCommands();
										foreach (ICommand command in commands)
										{
											WriteOutput("    Loaded {0}\r\n", command.Name);
										}
									}
									else
									{
										WriteOutput("   Error loading assembly: {0}", file.ErrorTextEx);
									}
								}
							}
						}
						catch (Exception exception)
						{
							WriteOutput("   Error loading assembly: {0}\r\n", exception.Message);
						}
					}
				}
			}
		}

		#region Debug

		#region Write

		/// <summary>
		/// All WriteOutput overloads write to _output, so they depend on OnConnection having
		/// created the pane.
		/// </summary>
		private void WriteOutput(object obj)
		{
			_output.OutputString(obj.ToString());
		}

		private void WriteOutput(string message)
		{
			_output.OutputString(message);
		}

		private void WriteOutput(string format, params object[] args)
		{
			_output.OutputString(string.Format(format, args));
		}

		/// <summary>
		/// Pads the first formatted part with spaces to 48 characters before the second part; for
		/// example, "Cmd X" gets 43 spaces. Longer text is not cut, and a format error is written
		/// in place of the line.
		/// </summary>
		private void WriteOutputColumns(string format1, string arg1, string format2, params object[] args)
		{
			try
			{
				string line = string.Format(format1, arg1);
				string textOut = string.Format(format2, args);
				if (line.Length < 48)
				{
					line += new string(' ', 48 - line.Length);
				}
				WriteOutput(line + textOut);
			}
			catch (Exception exception)
			{
				WriteOutput(exception.Message + "\r\n");
			}
		}

		#endregion

		/// <summary>
		/// The pane is cleared before it is shown, so each error report replaces the earlier
		/// output.
		/// </summary>
		private void ShowOutput()
		{
			_output.Clear();
			_output.Activate();
			_dte.ExecuteCommand("View.Output", string.Empty);
		}

		/// <summary>
		/// Gives focus back to the editor after the output pane has been activated, if a document
		/// is open.
		/// </summary>
		public void ActivateCurrentDocument()
		{
			if (_dte.ActiveDocument != null)
			{
				_dte.ActiveDocument.Activate();
			}
		}

		#endregion
	}
}

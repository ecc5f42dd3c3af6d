// Stand-in for the IDE (DevEnv): not the real host. The automation model the add-in talks to:
// commands, windows, the output pane, find, undo, events and a solution.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace DevEnv
{
	public class DevDte : HostObject
	{
		private readonly List<DevDocument> _documents = new List<DevDocument>();

		public DevDte(Form mainForm)
			: base(typeof(DTE2), typeof(DTE))
		{
			Commands = new DevCommands();
			CommandBars = new DevCommandBars();
			Windows = new DevWindows();
			AddIns = new DevAddIns();
			UndoContext = new DevUndoContext();
			Find = new DevFind(this);
			Events = new DevEvents();
			Solution = new DevSolution();
			MainWindow = new DevWindow("DevEnv", mainForm);
			ActiveWindow = new DevWindow("Editor", null);
		}

		/// <summary>
		/// Fixed at "9.0" in this stub; the IDE reports the version it actually runs as.
		/// </summary>
		public string Version { get { return "9.0"; } }
		public DevDte DTE { get { return this; } }
		public DevCommands Commands { get; private set; }
		public DevCommandBars CommandBars { get; private set; }
		public DevWindows Windows { get; private set; }
		public DevAddIns AddIns { get; private set; }
		public DevUndoContext UndoContext { get; private set; }
		public DevFind Find { get; private set; }
		public DevEvents Events { get; private set; }
		public DevSolution Solution { get; set; }
		public DevWindow MainWindow { get; private set; }
		public DevWindow ActiveWindow { get; private set; }
		public DevDocument ActiveDocument { get; set; }

		/// <summary>Opens a file as the active document, or activates it when it is open.</summary>
		public DevDocument Open(string fileName)
		{
			string fullName = Path.GetFullPath(fileName);
			DevDocument document = _documents.FirstOrDefault(d => d.FullName == fullName);
			if (document == null)
			{
				document = new DevDocument(this, fullName);
				_documents.Add(document);
			}
			ActiveDocument = document;
			return document;
		}

		/// <summary>
		/// Only File.OpenFile and View.Output are known here, and View.Output does nothing; the IDE
		/// runs any command it has registered, while this stub throws for every other name.
		/// </summary>
		public void ExecuteCommand(string commandName, string commandArgs)
		{
			switch (commandName)
			{
				case "File.OpenFile":
					Open(commandArgs.Trim().Trim('"'));
					break;
				case "View.Output":
					break;
				default:
					throw new ArgumentException(string.Format("Unknown command '{0}'.", commandName));
			}
		}
	}

	#region Commands

	public class DevCommands : HostCollection<DevCommand>
	{
		public DevCommands()
			: base(typeof(Commands2))
		{
		}

		/// <summary>Throws for a name that is not registered, as the IDE does.</summary>
		public DevCommand Item(object index, int id)
		{
			DevCommand command = Items.FirstOrDefault(c => c.Name == (string)index);
			if (command == null) throw new ArgumentException(string.Format("Command '{0}' not found.", index));
			return command;
		}

		/// <summary>
		/// Only the add-in and the name are used; button text, tooltip, bitmap, status, style and
		/// control type are ignored, while the IDE stores them with the command.
		/// </summary>
		public DevCommand AddNamedCommand2(DevAddIn addIn, string name, string buttonText, string tooltip, bool msoButton, object bitmap, ref object[] contextUIGUIDs, int status, int style, vsCommandControlType controlType)
		{
			DevCommand command = new DevCommand(addIn.ProgID + "." + name);
			Items.Add(command);
			return command;
		}
	}

	public class DevCommand : HostObject
	{
		private object[] _bindings = new object[0];

		public DevCommand(string name)
			: base(typeof(Command))
		{
			Name = name;
			Controls = new List<string>();
		}

		public string Name { get; private set; }
		public List<string> Controls { get; private set; }

		/// <summary>Takes one binding text or an array of them; gives an array.</summary>
		public object Bindings
		{
			get { return _bindings; }
			set { _bindings = value as object[] ?? new object[] { value }; }
		}

		public DevCommandBarControl AddControl(DevCommandBar owner, int position)
		{
			Controls.Add(owner.Name);
			return new DevCommandBarControl();
		}
	}

	public class DevCommandBars : HostObject
	{
		private readonly Dictionary<string, DevCommandBar> _bars = new Dictionary<string, DevCommandBar>();

		public DevCommandBars()
			: base(typeof(CommandBars))
		{
		}

		public DevCommandBar get_Item(object index)
		{
			string name = (string)index;
			if (!_bars.ContainsKey(name)) _bars[name] = new DevCommandBar(name);
			return _bars[name];
		}
	}

	public class DevCommandBar : HostObject
	{
		public DevCommandBar(string name)
			: base(typeof(CommandBar))
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class DevCommandBarControl : HostObject
	{
		public DevCommandBarControl()
			: base(typeof(CommandBarControl))
		{
		}
	}

	#endregion

	#region Windows and output

	public class DevWindows : HostCollection<DevWindow>
	{
		public DevWindows()
			: base(typeof(Windows2))
		{
			Output = new DevOutputWindow();
		}

		public DevOutputWindow Output { get; private set; }
		public DevWindow ToolWindow { get; private set; }

		/// <summary>
		/// Only the Output window kind is found, and as a new window object on each call; the IDE
		/// looks up any of its windows.
		/// </summary>
		public DevWindow Item(object index)
		{
			if ((string)index != EnvDTE.Constants.vsWindowKindOutput) throw new ArgumentException(string.Format("Window '{0}' not found.", index));
			return new DevWindow("Output", null) { Object = Output };
		}

		/// <summary>
		/// Creates the control by its class name from the assembly file and shows it in a form with
		/// the caption.
		/// </summary>
		public DevWindow CreateToolWindow2(DevAddIn addIn, string assembly, string className, string caption, string guidPosition, ref object controlObject)
		{
			// The control goes into a plain form that stays hidden until Visible is set, and
			// guidPosition is ignored; the IDE hosts the control in a dockable tool window.
			Control control = (Control)Assembly.LoadFrom(assembly).CreateInstance(className);
			Form form = new Form();
			form.Text = caption;
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);
			controlObject = control;
			ToolWindow = new DevWindow(caption, form) { Object = control, AddIn = addIn };
			return ToolWindow;
		}
	}

	public class DevWindow : HostObject
	{
		private readonly Form _form;

		public DevWindow(string caption, Form form)
			: base(typeof(Window))
		{
			Caption = caption;
			_form = form;
		}

		public string Caption { get; private set; }
		public object Object { get; set; }
		/// <summary>The add-in a tool window was created for.</summary>
		public DevAddIn AddIn { get; set; }
		public IntPtr HWnd { get { return _form != null ? _form.Handle : IntPtr.Zero; } }
		public object TabPicture { get; private set; }

		public bool Visible
		{
			get { return _form != null && _form.Visible; }
			set { if (_form != null) _form.Visible = value; }
		}

		public int Width
		{
			get { return _form.Width; }
			set { _form.Width = value; }
		}

		public int Height
		{
			get { return _form.Height; }
			set { _form.Height = value; }
		}

		public void SetFocus()
		{
			if (_form != null) _form.Activate();
		}

		public void SetTabPicture(object picture)
		{
			TabPicture = picture;
		}
	}

	public class DevOutputWindow : HostObject
	{
		public DevOutputWindow()
			: base(typeof(OutputWindow))
		{
			OutputWindowPanes = new DevOutputWindowPanes();
		}

		public DevOutputWindowPanes OutputWindowPanes { get; private set; }
	}

	public class DevOutputWindowPanes : HostCollection<DevOutputWindowPane>
	{
		public DevOutputWindowPanes()
			: base(typeof(OutputWindowPanes))
		{
		}

		public DevOutputWindowPane Item(object index)
		{
			return index is string ? Items.First(pane => pane.Name == (string)index) : Items[Convert.ToInt32(index) - 1];
		}

		public DevOutputWindowPane Add(string name)
		{
			DevOutputWindowPane pane = new DevOutputWindowPane(name);
			Items.Add(pane);
			return pane;
		}
	}

	/// <summary>
	/// An output pane: what is written goes to standard output as it comes, and is kept.
	/// </summary>
	public class DevOutputWindowPane : HostObject
	{
		private readonly System.Text.StringBuilder _text = new System.Text.StringBuilder();

		public DevOutputWindowPane(string name)
			: base(typeof(OutputWindowPane))
		{
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>Everything written since the pane was created, clears included.</summary>
		public string Written { get { return _text.ToString(); } }

		public void OutputString(string text)
		{
			_text.Append(text);
			Console.Write(text.Replace("\r\n", "\n"));
		}

		/// <summary>
		/// Empty in this stub: the text stays in the pane and in Written, unlike the IDE, which
		/// empties the pane.
		/// </summary>
		public void Clear()
		{
		}

		/// <summary>
		/// Does nothing here; the IDE brings the pane to the front of the Output window.
		/// </summary>
		public void Activate()
		{
		}
	}

	#endregion

	#region Add-ins, undo and find

	public class DevAddIns : HostObject
	{
		private readonly List<DevAddIn> _addIns = new List<DevAddIn>();

		public DevAddIns()
			: base(typeof(AddIns))
		{
		}

		public DevAddIn Add(string progId)
		{
			DevAddIn addIn = new DevAddIn(progId);
			_addIns.Add(addIn);
			return addIn;
		}

		public DevAddIn Item(object index)
		{
			return _addIns[Convert.ToInt32(index) - 1];
		}
	}

	public class DevAddIn : HostObject
	{
		public DevAddIn(string progId)
			: base(typeof(AddIn))
		{
			ProgID = progId;
		}

		public string ProgID { get; private set; }
	}

	public class DevUndoContext : HostObject
	{
		public DevUndoContext()
			: base(typeof(UndoContext))
		{
		}

		public bool IsOpen { get; private set; }

		public void Open(string name, bool strict)
		{
			if (IsOpen) throw new InvalidOperationException("An undo context is already open.");
			IsOpen = true;
		}

		public void Close()
		{
			IsOpen = false;
		}
	}

	/// <summary>
	/// Find in the active document: Execute selects the next match after the caret, from the top
	/// when there is none below.
	/// </summary>
	public class DevFind : HostObject
	{
		private readonly DevDte _dte;

		public DevFind(DevDte dte)
			: base(typeof(Find))
		{
			_dte = dte;
			FindWhat = string.Empty;
		}

		public string FindWhat { get; set; }
		public bool MatchCase { get; set; }
		public vsFindAction Action { get; set; }
		public vsFindTarget Target { get; set; }

		/// <summary>
		/// Action and Target are ignored, as is every option but match case: the search always runs
		/// in the active document and selects the match, whereas the IDE honours those settings.
		/// </summary>
		public vsFindResult Execute()
		{
			DevDocument document = _dte.ActiveDocument;
			if (document == null) return vsFindResult.vsFindResultNotFound;
			Regex regex = DevPoint.FindRegex(FindWhat, MatchCase ? (int)vsFindOptions.vsFindOptionsMatchCase : 0);
			Match match = regex.Match(document.Text, document.Selection.BottomPoint.Offset);
			if (!match.Success) match = regex.Match(document.Text);
			if (!match.Success) return vsFindResult.vsFindResultNotFound;
			document.Selection.MoveToPoint(new DevPoint(document, match.Index), false);
			document.Selection.MoveToPoint(new DevPoint(document, match.Index + match.Length), true);
			return vsFindResult.vsFindResultFound;
		}
	}

	#endregion

	#region Events

	public class DevEvents : HostObject
	{
		private readonly Dictionary<string, DevProjectItemsEvents> _projectItemsEvents = new Dictionary<string, DevProjectItemsEvents>();

		public DevEvents()
			: base(typeof(Events2))
		{
			SolutionEvents = new DevSolutionEvents();
			SolutionItemsEvents = new DevProjectItemsEvents();
			DocumentEvents = new DevDocumentEvents();
			foreach (string name in new[] { "CSharpProjectItemsEvents", "VBProjectItemsEvents", "VJSharpProjectItemsEvents" })
			{
				_projectItemsEvents[name] = new DevProjectItemsEvents();
			}
		}

		public DevSolutionEvents SolutionEvents { get; private set; }
		public DevProjectItemsEvents SolutionItemsEvents { get; private set; }
		public DevDocumentEvents DocumentEvents { get; private set; }

		public DevProjectItemsEvents CSharpProjectItemsEvents
		{
			get { return _projectItemsEvents["CSharpProjectItemsEvents"]; }
		}

		public object GetObject(string name)
		{
			return _projectItemsEvents[name];
		}

		/// <summary>
		/// The document argument is ignored, so the same events serve every document; the IDE
		/// limits them to the document given.
		/// </summary>
		public DevDocumentEvents get_DocumentEvents(object document)
		{
			return DocumentEvents;
		}
	}

	public class DevSolutionEvents : HostObject
	{
		public DevSolutionEvents()
			: base(typeof(SolutionEvents))
		{
		}

		public event _dispSolutionEvents_OpenedEventHandler Opened;
		public event _dispSolutionEvents_ProjectAddedEventHandler ProjectAdded;
		public event _dispSolutionEvents_ProjectRemovedEventHandler ProjectRemoved;

		public void RaiseOpened()
		{
			if (Opened != null) Opened();
		}

		public void RaiseProjectAdded(DevProject project)
		{
			if (ProjectAdded != null) ProjectAdded(project.As<Project>());
		}

		public void RaiseProjectRemoved(DevProject project)
		{
			if (ProjectRemoved != null) ProjectRemoved(project.As<Project>());
		}
	}

	public class DevProjectItemsEvents : HostObject
	{
		public DevProjectItemsEvents()
			: base(typeof(ProjectItemsEvents))
		{
		}

		public event _dispProjectItemsEvents_ItemAddedEventHandler ItemAdded;
		public event _dispProjectItemsEvents_ItemRemovedEventHandler ItemRemoved;
		public event _dispProjectItemsEvents_ItemRenamedEventHandler ItemRenamed;

		public void RaiseItemAdded(DevProjectItem item)
		{
			if (ItemAdded != null) ItemAdded(item.As<ProjectItem>());
		}

		public void RaiseItemRemoved(DevProjectItem item)
		{
			if (ItemRemoved != null) ItemRemoved(item.As<ProjectItem>());
		}

		public void RaiseItemRenamed(DevProjectItem item, string oldName)
		{
			if (ItemRenamed != null) ItemRenamed(item.As<ProjectItem>(), oldName);
		}
	}

	public class DevDocumentEvents : HostObject
	{
		public DevDocumentEvents()
			: base(typeof(DocumentEvents))
		{
		}

		public event _dispDocumentEvents_DocumentSavedEventHandler DocumentSaved;

		public void RaiseDocumentSaved(DevDocument document)
		{
			if (DocumentSaved != null) DocumentSaved(document.As<Document>());
		}
	}

	#endregion

	#region Solution

	public class DevSolution : HostObject
	{
		public DevSolution()
			: base(typeof(Solution))
		{
			FileName = string.Empty;
			Projects = new HostCollection<DevProject>(typeof(Projects));
		}

		public string FileName { get; set; }
		public HostCollection<DevProject> Projects { get; private set; }
	}

	public class DevProject : HostObject
	{
		public DevProject(string name, string kind)
			: base(typeof(Project))
		{
			Name = name;
			Kind = kind;
			ProjectItems = new HostCollection<DevProjectItem>(typeof(ProjectItems));
		}

		public string Name { get; private set; }
		public string Kind { get; private set; }
		public HostCollection<DevProjectItem> ProjectItems { get; private set; }
	}

	/// <summary>
	/// A file of a project, or the item of an open document; .cs files have a code model.
	/// </summary>
	public class DevProjectItem : HostObject
	{
		private readonly DevDocument _document;

		public DevProjectItem(string fullPath, DevDocument document)
			: base(typeof(ProjectItem))
		{
			_document = document;
			FullPath = fullPath;
			Properties = new DevProperties(this);
		}

		public string FullPath { get; set; }
		public string Name { get { return Path.GetFileName(FullPath); } }
		public string Kind { get { return EnvDTE.Constants.vsProjectItemKindPhysicalFile; } }
		public DevProperties Properties { get; private set; }
		public object ProjectItems { get { return null; } }
		public object SubProject { get { return null; } }
		public bool IsDirty { get { return _document != null && !_document.Saved; } }

		public DevCodeModel FileCodeModel
		{
			// Only .cs files that are open as a document get a code model here; the IDE also gives
			// one for Visual Basic files.
			get { return _document != null && string.Compare(Path.GetExtension(FullPath), ".cs", true) == 0 ? new DevCodeModel(_document) : null; }
		}
	}

	public class DevProperties : HostObject
	{
		private readonly DevProjectItem _item;

		public DevProperties(DevProjectItem item)
			: base(typeof(Properties))
		{
			_item = item;
		}

		public DevProperty Item(object index)
		{
			// Only FullPath is known in this stub; the IDE's project items carry many more
			// properties.
			if ((string)index != "FullPath") throw new ArgumentException(string.Format("Property '{0}' not found.", index));
			return new DevProperty(_item.FullPath);
		}
	}

	public class DevProperty : HostObject
	{
		public DevProperty(object value)
			: base(typeof(Property))
		{
			Value = value;
		}

		public object Value { get; private set; }
	}

	#endregion
}

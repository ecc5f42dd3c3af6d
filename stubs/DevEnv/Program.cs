// Stand-in for the IDE (DevEnv): not the real host. It loads the add-in whose ProgId is
// "AutoCode2008" from the assemblies beside it, connects it, then reads host actions from standard
// input, one a line.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using Microsoft.Win32;

namespace DevEnv
{
	public class Program
	{
		public const string ProgId = "AutoCode2008";
		public const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";

		private readonly DevAddIn _addInInstance;
		private IDTExtensibility2 _addIn;
		private static Type _addInType;

		[STAThread]
		public static void Main(string[] args)
		{
			Program host = new Program();
			host.Connect();
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				if (line.Trim() == string.Empty || line.TrimStart().StartsWith("#")) continue;
				try
				{
					host.Run(line);
				}
				catch (Exception exception)
				{
					Console.WriteLine("DevEnv: '{0}' failed: {1}", line, exception.Message);
				}
			}
			host.Disconnect();
		}

		/// <summary>Starts the host; the add-ins named are registered before this one.</summary>
		public Program(params string[] otherAddIns)
		{
			Form mainForm = new Form();
			mainForm.Text = "DevEnv";
			mainForm.Show();
			Dte = new DevDte(mainForm);
			foreach (string other in otherAddIns)
				Dte.AddIns.Add(other);
			_addInInstance = Dte.AddIns.Add(ProgId);
			RegisterProductDir();
		}

		public DevDte Dte { get; private set; }

		/// <summary>
		/// The add-in compiles templates against the IDE's public assemblies, which it finds through
		/// this key: it points at the stand-in's folder.
		/// </summary>
		private static void RegisterProductDir()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\VisualStudio\9.0\Setup\VS"))
			{
				key.SetValue("ProductDir", Folder);
			}
		}

		/// <summary>The stand-in's folder, which holds the add-in.</summary>
		public static string Folder
		{
			get { return Path.GetDirectoryName(typeof(Program).Assembly.Location) + Path.DirectorySeparatorChar; }
		}

		/// <summary>Creates the add-in class by its ProgId and connects it after start-up.</summary>
		public void Connect()
		{
			if (_addInType == null)
			{
				_addInType = Directory.GetFiles(Folder, "*.dll")
					.SelectMany(file => ExportedTypes(file))
					.First(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(a => a.Value == ProgId));
			}
			_addIn = (IDTExtensibility2)Activator.CreateInstance(_addInType);
			Array custom = new object[0];
			_addIn.OnConnection(Dte.Proxy, ext_ConnectMode.ext_cm_AfterStartup, _addInInstance.Proxy, ref custom);
			Application.DoEvents();
		}

		private static Type[] ExportedTypes(string file)
		{
			try
			{
				return Assembly.LoadFrom(file).GetExportedTypes();
			}
			catch
			{
				return new Type[0];
			}
		}

		public void Disconnect()
		{
			Array custom = new object[0];
			// Shutdown calls only OnDisconnection, always in host-shutdown mode; the real IDE also
			// calls OnBeginShutdown first when it closes.
			_addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
		}

		/// <summary>Runs one host action.</summary>
		public void Run(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 2);
			string rest = words.Length > 1 ? words[1] : null;
			DevDocument document = Dte.ActiveDocument;
			switch (words[0])
			{
				case "open":
					int lineNumber = 0;
					bool hasLine = rest.Contains(' ') && int.TryParse(rest.Substring(rest.LastIndexOf(' ') + 1), out lineNumber);
					document = Dte.Open(hasLine ? rest.Substring(0, rest.LastIndexOf(' ')) : rest);
					document.Selection.MoveToPoint(new DevPoint(document, document.EndOfLine(lineNumber)), false);
					break;
				case "type":
					document.Selection.Text = rest ?? string.Empty;
					break;
				case "select":
					int index = document.Text.IndexOf(rest, StringComparison.Ordinal);
					if (index < 0) throw new ArgumentException(string.Format("'{0}' is not in the document.", rest));
					document.Selection.MoveToPoint(new DevPoint(document, index), false);
					document.Selection.MoveToPoint(new DevPoint(document, index + rest.Length), true);
					break;
				case "exec":
					Exec(ProgId + ".Execute", rest);
					break;
				case "catalog":
					Exec(ProgId + ".Catalog", rest);
					break;
				case "save":
					document.Save();
					Dte.Events.DocumentEvents.RaiseDocumentSaved(document);
					break;
				case "solution":
					OpenSolution(rest);
					break;
				case "additem":
					DevProjectItem added = new DevProjectItem(Path.GetFullPath(rest), null);
					Project.ProjectItems.Items.Add(added);
					Dte.Events.CSharpProjectItemsEvents.RaiseItemAdded(added);
					break;
				case "removeitem":
					DevProjectItem removed = Item(rest);
					Project.ProjectItems.Items.Remove(removed);
					Dte.Events.CSharpProjectItemsEvents.RaiseItemRemoved(removed);
					break;
				case "renameitem":
					string[] names = rest.Split(' ');
					DevProjectItem renamed = Item(names[0]);
					string newPath = Path.GetFullPath(names[1]);
					if (File.Exists(renamed.FullPath) && !File.Exists(newPath)) File.Move(renamed.FullPath, newPath);
					renamed.FullPath = newPath;
					Dte.Events.CSharpProjectItemsEvents.RaiseItemRenamed(renamed, Path.GetFileName(names[0]));
					break;
				case "show":
					Console.WriteLine("---- {0} ----", document.Name);
					Console.WriteLine(document.Text);
					Console.WriteLine("---- selected: '{0}' ----", document.Selection.Text);
					break;
				case "wait":
					ApplicationContext context = new ApplicationContext();
					using (Timer timer = new Timer())
					{
						timer.Interval = (int)(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture) * 1000);
						timer.Tick += delegate { context.ExitThread(); };
						timer.Start();
						Application.Run(context);
					}
					break;
				default:
					throw new ArgumentException(string.Format("Unknown action '{0}'.", words[0]));
			}
			Application.DoEvents();
		}

		/// <summary>
		/// Runs a named command of the add-in, as its key or menu item does: only when the add-in's
		/// QueryStatus reports it supported and enabled.
		/// </summary>
		public bool Exec(string commandName, string commandArgs)
		{
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
			object text = null;
			((IDTCommandTarget)_addIn).QueryStatus(commandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			vsCommandStatus enabled = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
			if ((status & enabled) != enabled)
			{
				Console.WriteLine("DevEnv: command '{0}' is not enabled.", commandName);
				return false;
			}
			object args = commandArgs;
			object varOut = null;
			bool handled = false;
			((IDTCommandTarget)_addIn).Exec(commandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref args, ref varOut, ref handled);
			return handled;
		}

		private DevProject Project
		{
			get { return Dte.Solution.Projects.Items.First(); }
		}

		private DevProjectItem Item(string path)
		{
			return Project.ProjectItems.Items.First(item => item.FullPath == Path.GetFullPath(path));
		}

		/// <summary>Opens a solution of one C# project that holds the files of the folder.</summary>
		private void OpenSolution(string folder)
		{
			folder = Path.GetFullPath(folder);
			DevProject project = new DevProject(Path.GetFileName(folder), CSharpProjectKind);
			foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
			{
				project.ProjectItems.Items.Add(new DevProjectItem(file, null));
			}
			Dte.Solution = new DevSolution();
			Dte.Solution.FileName = Path.Combine(folder, project.Name + ".sln");
			Dte.Solution.Projects.Items.Add(project);
			Dte.Events.SolutionEvents.RaiseOpened();
		}
	}
}

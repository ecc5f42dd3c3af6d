using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevEnv;
using ObraTor.AutoCode.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObraTor.AutoCode.Tests
{
	/// <summary>
	/// The add-in loaded by the IDE stand-in, driven by host actions as a user drives the IDE.
	/// </summary>
	public class HostTests
	{
		private readonly Program _host;

		public HostTests()
		{
			// "Other.Connect" goes into the host's AddIns before AutoCode2008, so the add-in under
			// test is not the first entry in that collection.
			_host = new Program("Other.Connect");
			_host.Connect();
		}

		private string Output
		{
			// Written holds everything the pane has received since the host started, which is why
			// the tests check it with Contains rather than Equal.
			get { return _host.Dte.Windows.Output.OutputWindowPanes.Item("AutoCode 2008").Written; }
		}

		private DevDocument Open(string text, int line)
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cs");
			File.WriteAllText(file, text);
			_host.Run(string.Format("open {0} {1}", file, line));
			return _host.Dte.ActiveDocument;
		}

		private static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			return folder;
		}

		private CommandInfo[] CatalogWindowCommands()
		{
			// The catalog control must hold exactly one TreeView among its direct child controls;
			// Single throws otherwise.
			TreeView tree = ((Control)_host.Dte.Windows.ToolWindow.Object).Controls.OfType<TreeView>().Single();
			// Commands sit at the third level of the tree: top nodes, then their children, then
			// the nodes whose Tag is a CommandInfo.
			return tree.Nodes.Cast<TreeNode>().SelectMany(l => l.Nodes.Cast<TreeNode>()).SelectMany(c => c.Nodes.Cast<TreeNode>()).Select(n => (CommandInfo)n.Tag).ToArray();
		}

		internal static void Press(Form form, Keys key)
		{
			// Calls the protected Form.ProcessDialogKey by reflection, so the form handles the key
			// as a dialog key without a real keystroke reaching the window.
			typeof(Form).GetMethod("ProcessDialogKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { key });
		}

		[Fact]
		public void LoadingRegistersCommandsAndReportsCatalog()
		{
			// Each binding string has the form "scope::keys", and both commands have exactly one
			// binding in the Global scope.
			Assert.Equal(new object[] { "Global::Ctrl+Enter" }, (object[])_host.Dte.Commands.Item("AutoCode2008.Execute", 0).Bindings);
			Assert.Equal(new object[] { "Global::Ctrl+0" }, (object[])_host.Dte.Commands.Item("AutoCode2008.Catalog", 0).Bindings);
			Assert.Contains("Tools", _host.Dte.Commands.Item("AutoCode2008.Execute", 0).Controls);
			Assert.Contains("AutoCode 2008 - (c) 2008", Output);
			Assert.Contains("Loaded command 'Property'", Output);
			Assert.Contains("Loaded command 'Field'", Output);
		}

		[Fact]
		public void EditorLineRunsTemplateCommand()
		{
			DevDocument document = Open("class Person\n{\n\tstring name prop\n}\n", 3);
			_host.Run("exec");

			Assert.Equal("class Person\n{\nprivate string _name;\npublic string Name{\n\tget { return _name; }\n}\n\n}\n", document.Text);
			Assert.Contains("Executed command 'Property'", Output);
			Assert.False(_host.Dte.UndoContext.IsOpen);
		}

		[Fact]
		public void UntakenLineOpensCommandInputThatRunsTheTypedLine()
		{
			DevDocument document = Open("class Person\n{\n\tnothing takes this\n}\n", 3);
			_host.Run("exec");
			// No command takes "nothing takes this", so exec instead shows a CommandInputForm;
			// exactly one of them must be visible.
			CommandInputForm input = Application.OpenForms.OfType<CommandInputForm>().Single(form => form.Visible);

			input.Controls.OfType<TextBox>().Single().Text = "int age field";
			Press(input, Keys.Enter);

			Assert.False(input.Visible);
			// The document line stays and the Field output goes on a new line after it. The
			// comment in the output holds the typed "int age" without a tab, so the typed text,
			// not the document line, fed the command.
			Assert.Equal("class Person\n{\n\tnothing takes this\n\t\tprivate int age; // int age\n}\n", document.Text);
			Assert.Contains("Executed command 'Field'", Output);
		}

		[Fact]
		public void TemplateInsertsAtEndOfClassBody()
		{
			DevDocument document = Open("namespace Demo\n{\n\tclass Person\n\t{\n\t\tint age field\n\t\tpublic void Run()\n\t\t{\n\t\t}\n\t}\n}\n", 5);
			_host.Run("exec");

			Assert.Equal("namespace Demo\n{\n\tclass Person\n\t{\n\n\t\tpublic void Run()\n\t\t{\n\t\t}\n\t\tprivate int age; // \t\tint age\n\t}\n}\n", document.Text);
		}

		[Fact]
		public void TimedCommandRunsCleanAfterAFailedRun()
		{
			string folder = NewFolder();
			// Timed.autox is Field.autox with the shortcut "timed" and an Execution timeout. Its
			// command is still named 'Field', so the error and success messages below both name
			// Field.
			File.WriteAllText(Path.Combine(folder, "Timed.autox"), File.ReadAllText(Path.Combine("Commands", "Field.autox")).Replace("<CommandLine shortcut=\"field\" />", "<CommandLine shortcut=\"timed\" /><Execution timeout=\"20000\" />"));
			_host.Run("solution " + folder);
			Open("int age timed\n", 1);
			// "int age timed" stands alone, with no class around it, and this run reports an error
			// executing the command.
			_host.Run("exec");
			Assert.Contains("Error executing command 'Field'", Output);

			DevDocument document = Open("class Person\n{\n\tint age timed\n}\n", 3);
			_host.Run("exec");

			// The same command then runs normally in a class, so the failed run left nothing
			// behind that blocks the next one.
			Assert.Equal("class Person\n{\n\n\t\tprivate int age; // \tint age\n}\n", document.Text);
			Assert.Contains("Executed command 'Field'", Output);
		}

		[Fact]
		public void CatalogShowsToolWindowWithCommands()
		{
			_host.Run("catalog");

			DevWindow window = _host.Dte.Windows.ToolWindow;
			Assert.True(window.Visible);
			// The tool window must be at least 270 wide and 375 high, and it must belong to the
			// add-in's ProgID.
			Assert.True(window.Width >= 270 && window.Height >= 375);
			Assert.Equal("AutoCode2008", window.AddIn.ProgID);
			string[] commands = CatalogWindowCommands().Select(c => c.Name).ToArray();
			Assert.Contains("Property", commands);
			Assert.Contains("Field", commands);
		}
	
		[Fact]
		public void CatalogCommandLoadsAssemblyAsWholeCatalog()
		{
			string dll = Path.Combine(NewFolder(), "Hello.dll");
			// Compiles Data/Hello.autocs into Hello.dll in a new folder, against the commands
			// library and the two IDE interop assemblies named here.
			CompilerParameters parameters = new CompilerParameters(new[] { "ObraTor.AutoCode.Commands.dll", "Microsoft.VisualStudio.Interop.dll", "envdte.dll" }, dll);
			CompilerResults results = CodeDomProvider.CreateProvider("csharp").CompileAssemblyFromFile(parameters, Path.Combine("Data", "Hello.autocs"));
			Assert.False(results.Errors.HasErrors);

			_host.Run("catalog " + dll);
			Assert.Contains("    Loaded Hello", Output);
			// "catalog <dll>" passes the path as the Catalog command's argument. Afterwards every
			// command in the window comes from that dll, so Property and Field are no longer
			// listed.
			Assert.Equal(new[] { dll }, CatalogWindowCommands().Select(c => c.FileName));

			DevDocument document = Open("class A\n{\n\tworld hello\n}\n", 3);
			_host.Run("exec");
			// "world hello" becomes "// Hello, \tworld!", with the line's indent kept inside the
			// output.
			Assert.Equal("class A\n{\n// Hello, \tworld!\n}\n", document.Text);
		}

		[Fact]
		public void SourceCommandCompilesAndReportsErrorLineOnSave()
		{
			string folder = NewFolder();
			string source = Path.Combine(folder, "Hello.autocs");
			File.Copy(Path.Combine("Data", "Hello.autocs"), source);
			_host.Run("solution " + folder);
			DevDocument document = Open("class A\n{\n\tworld hello\n}\n", 3);
			_host.Run("exec");
			Assert.Equal("class A\n{\n// Hello, \tworld!\n}\n", document.Text);

			_host.Run("open " + source);
			_host.Run("select protected override");
			// Selecting "protected override" and typing over it replaces it with a misspelled
			// keyword, which breaks compilation of the source command.
			_host.Run("type protected overide");
			// The save action raises DocumentSaved. The add-in then recompiles the saved command
			// file and reports the error by file name and line number.
			_host.Run("save");
			Assert.Contains("======== Error updating command file '" + source + "' ========", Output);
			Assert.Contains("Hello.autocs - Line 8: error CS", Output);
		}

		[Fact]
		public void SolutionCommandFilesFollowProjectItems()
		{
			string folder = NewFolder();
			File.Copy(Path.Combine("Commands", "Field.autox"), Path.Combine(folder, "Field.autox"));
			File.Copy(Path.Combine("Data", "Hello.autocs"), Path.Combine(folder, "Hello.autocs"));
			File.WriteAllText(Path.Combine(folder, "Notes.txt"), "not a command");
			_host.Run("solution " + folder);
			// Opening the solution loads a command from each template and source file in the
			// folder, and both carry their file names.
			Assert.Contains("  Loaded command 'Field' - Field.autox", Output);
			Assert.Contains("  Loaded command 'Hello' - Hello.autocs", Output);

			_host.Run("removeitem " + Path.Combine(folder, "Hello.autocs"));
			// removeitem takes the item out of the project and raises ItemRemoved; Hello then
			// leaves the catalog window.
			Assert.Contains("  Removed command 'Hello'", Output);
			Assert.DoesNotContain("Hello", CatalogWindowCommands().Select(c => c.Name));

			// renameitem moves the file on disk and raises ItemRenamed with the old file name. The
			// add-in then drops the old file's commands and loads them again from the new name,
			// and the command is still called Field.
			_host.Run("renameitem " + Path.Combine(folder, "Field.autox") + " " + Path.Combine(folder, "Member.autox"));
			Assert.Contains("  File 'Field.autox' removed from catalog", Output);
			Assert.Contains("  Loaded command 'Field' - Member.autox", Output);
			// The Where filter keeps only files in this folder, so the add-in's built-in commands
			// do not affect the comparison.
			Assert.Equal(new[] { Path.Combine(folder, "Member.autox") }, CatalogWindowCommands().Select(c => c.FileName).Where(f => f.StartsWith(folder)));
		}

		[Fact]
		public void SavedTemplateReportsUpdateOrErrorsWithSource()
		{
			string folder = NewFolder();
			string template = Path.Combine(folder, "Field.autox");
			// Adds debug="true" to the Execution settings, which makes a save also print the
			// generated source.
			File.WriteAllText(template, File.ReadAllText(Path.Combine("Commands", "Field.autox")).Replace("<CommandLine shortcut=\"field\" />", "<CommandLine shortcut=\"field\" /><Execution debug=\"true\" />"));
			_host.Run("solution " + folder);
			_host.Run("open " + template);

			_host.Run("save");
			Assert.Contains("======== Command 'Field' updated Ok ========", Output);
			Assert.Contains("---- Beginning of 'Field' source code ----", Output);

			_host.Run("select <%= args[1] %>");
			_host.Run("type <%= args[1] + %>");
			_host.Run("save");
			Assert.Contains("======== Error updating command 'Field' ========", Output);
			// "<%= args[1] + %>" is generated as "output.Write( args[1] + );", and that line no
			// longer compiles. The report shows the error code together with the generated code.
			Assert.Contains("output.Write( args[1] + );", Output);
			Assert.Contains("error CS1525", Output);
		}
	
		[Fact]
		public void CatalogWindowOpensCommandFileAndRefreshes()
		{
			_host.Run("catalog");
			CatalogControl control = (CatalogControl)_host.Dte.Windows.ToolWindow.Object;
			TreeView tree = control.Controls.OfType<TreeView>().Single();
			// The node text is the shortcut, then " - ", then the name: Property's shortcut is
			// "prop".
			TreeNode property = tree.Nodes.Cast<TreeNode>().SelectMany(l => l.Nodes.Cast<TreeNode>()).SelectMany(c => c.Nodes.Cast<TreeNode>()).Single(n => n.Text == "prop - Property");
			typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(property, MouseButtons.Left, 2, 0, 0) });

			Assert.Equal(((CommandInfo)property.Tag).FileName, _host.Dte.ActiveDocument.FullName);
			// Opening the file selects the quoted command name inside it.
			Assert.Equal("\"Property\"", _host.Dte.ActiveDocument.Selection.Text);

			// Split gives one more piece than there are matches. After the button click the count
			// must grow by exactly one, so the refresh reloads Property once.
			int loaded = Output.Split(new[] { "Loaded command 'Property'" }, System.StringSplitOptions.None).Length;
			control.Controls.OfType<Button>().Single().PerformClick();
			Assert.Equal(loaded + 1, Output.Split(new[] { "Loaded command 'Property'" }, System.StringSplitOptions.None).Length);
			Assert.Contains("Property", CatalogWindowCommands().Select(c => c.Name));
		}
	}
}

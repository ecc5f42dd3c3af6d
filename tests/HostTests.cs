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
			_host = new Program();
			_host.Connect();
		}

		private string Output
		{
			get { return _host.Dte.Windows.Output.OutputWindowPanes.Item("AutoCode 2008").Written; }
		}

		private DevDocument Open(string text, int line)
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cs");
			File.WriteAllText(file, text);
			_host.Run(string.Format("open {0} {1}", file, line));
			return _host.Dte.ActiveDocument;
		}

		internal static void Press(Form form, Keys key)
		{
			typeof(Form).GetMethod("ProcessDialogKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { key });
		}

		[Fact]
		public void LoadingRegistersCommandsAndReportsCatalog()
		{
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
			CommandInputForm input = Application.OpenForms.OfType<CommandInputForm>().Single(form => form.Visible);

			input.Controls.OfType<TextBox>().Single().Text = "int age field";
			Press(input, Keys.Enter);

			Assert.False(input.Visible);
			Assert.Equal("class Person\n{\n\tnothing takes this\n\t\tprivate int age;\n}\n", document.Text);
			Assert.Contains("Executed command 'Field'", Output);
		}

		[Fact]
		public void TemplateInsertsAtEndOfClassBody()
		{
			DevDocument document = Open("namespace Demo\n{\n\tclass Person\n\t{\n\t\tint age field\n\t\tpublic void Run()\n\t\t{\n\t\t}\n\t}\n}\n", 5);
			_host.Run("exec");

			Assert.Equal("namespace Demo\n{\n\tclass Person\n\t{\n\n\t\tpublic void Run()\n\t\t{\n\t\t}\n\t\tprivate int age;\n\t}\n}\n", document.Text);
		}

		[Fact]
		public void CatalogShowsToolWindowWithCommands()
		{
			_host.Run("catalog");

			DevWindow window = _host.Dte.Windows.ToolWindow;
			Assert.True(window.Visible);
			Assert.True(window.Width >= 270 && window.Height >= 375);
			TreeView tree = ((Control)window.Object).Controls.OfType<TreeView>().Single();
			string[] commands = tree.Nodes.Cast<TreeNode>().SelectMany(l => l.Nodes.Cast<TreeNode>()).SelectMany(c => c.Nodes.Cast<TreeNode>()).Select(n => n.Text).ToArray();
			Assert.Contains("prop - Property", commands);
			Assert.Contains("field - Field", commands);
		}
	}
}

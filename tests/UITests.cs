/*
 * Drives the Windows Forms parts directly. CommandInputForm gets simulated key presses through
 * HostTests.Press, and CatalogControl gets a loaded Property.autox template. The control's tree of
 * language, intermediate and command nodes is then checked, both when filled and after removal.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObraTor.AutoCode.Catalog;
using ObraTor.AutoCode.UI;
using Xunit;

namespace ObraTor.AutoCode.Tests
{
	public class UITests
	{
		[Fact]
		public void CommandInputRaisesOnEnterOnly()
		{
			List<string> received = new List<string>();
			CommandInputForm form = new CommandInputForm();
			form.OnCommandInput += delegate(string text) { received.Add(text); };
			TextBox box = form.Controls.OfType<TextBox>().Single();

			box.Text = "string name prop";
			HostTests.Press(form, Keys.Escape);
			box.Text = "   ";
			HostTests.Press(form, Keys.Enter);
			box.Text = "int count prop";
			HostTests.Press(form, Keys.Enter);

			// Escape and a whitespace-only line must not raise the event, so only the last entry
			// is recorded.
			Assert.Equal(new[] { "int count prop" }, received);
		}

		[Fact]
		public void CatalogControlAddsRefreshesAndRemovesFileCommands()
		{
			CommandTemplate file = new CommandTemplate();
			Assert.True(file.Load(Path.GetFullPath(Path.Combine("Commands", "Property.autox"))));
			CatalogControl control = new CatalogControl();
			TreeView tree = control.Controls.OfType<TreeView>().Single();

			control.Add(file);
			control.Refresh(file);
			TreeNode language = Assert.Single(tree.Nodes.Cast<TreeNode>());
			Assert.Equal("CS", language.Text);
			TreeNode command = Assert.Single(Assert.Single(language.Nodes.Cast<TreeNode>()).Nodes.Cast<TreeNode>());
			Assert.Equal("prop - Property", command.Text);
			Assert.Equal(file.FileName, ((CommandInfo)command.Tag).FileName);

			// The lowercased path is passed, so removal is expected to match file names regardless
			// of case; removing the only file leaves the tree empty.
			control.Remove(file.FileName.ToLower());
			Assert.Empty(tree.Nodes);
		}
	}
}

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObraTor.AutoCode.Commands;

namespace ObraTor.AutoCode.UI
{
	/// <summary>
	/// Content of the "AutoCode Catalog" tool window: the catalog's commands as a tree of language
	/// category, category and command, with a Refresh button.
	/// </summary>
	[ComVisible(true)]
	public class CatalogControl : UserControl
	{
		public delegate void CommandCatalogDoubleClickHandler(object sender, CommandInfo cmdInfo);
		public delegate void CatalogRefreshHandler(object sender, EventArgs args);

		public event CommandCatalogDoubleClickHandler CommandCatalogDoubleClick;
		public event CatalogRefreshHandler CatalogRefresh;

		private Button _refreshButton;
		private TreeView _tree;

		public CatalogControl()
		{
			_refreshButton = new Button();
			_refreshButton.Text = "Refresh";
			_refreshButton.Click += delegate(object sender, EventArgs args)
			{
				if (CatalogRefresh != null) CatalogRefresh(this, args);
			};

			_tree = new TreeView();
			_tree.CheckBoxes = true;
			_tree.NodeMouseDoubleClick += delegate(object sender, TreeNodeMouseClickEventArgs args)
			{
				CommandInfo cmdInfo = args.Node.Tag as CommandInfo;
				if (cmdInfo != null && CommandCatalogDoubleClick != null) CommandCatalogDoubleClick(this, cmdInfo);
			};

			Controls.Add(_refreshButton);
			Controls.Add(_tree);
			ReArrange();
		}

		/// <summary>
		/// Lays the button along the top and the tree in the rest of the control.
		/// </summary>
		public void ReArrange()
		{
			_refreshButton.SetBounds(0, 0, 80, _refreshButton.PreferredSize.Height);
			_tree.SetBounds(0, _refreshButton.Bottom, ClientSize.Width, Math.Max(0, ClientSize.Height - _refreshButton.Bottom));
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			ReArrange();
		}

		public void Clear()
		{
			_tree.Nodes.Clear();
		}

		public void Add(CommandInfo cmdInfo)
		{
			TreeNode language = GetNode(_tree.Nodes, cmdInfo.LanguageCategory, "Common");
			TreeNode category = GetNode(language.Nodes, cmdInfo.Category, "Misc");
			TreeNode node = category.Nodes.Add(string.Format("{0} - {1}", cmdInfo.Shortcut, cmdInfo.Name));
			node.Tag = cmdInfo;
		}

		/// <summary>
		/// Adds one entry for each command of the file, carrying the file's name.
		/// </summary>
		public void Add(ICommandFile file)
		{
			ICommand[] commands = file.GetCommands();
			if (commands != null)
			{
				foreach (ICommand command in commands)
				{
					Add(new CommandInfo(command, file.FileName));
				}
			}
		}

		/// <summary>
		/// Removes the commands of the file, and the categories left empty; the catalog lower-cases
		/// file names, so they are compared without case.
		/// </summary>
		public void Remove(string fileName)
		{
			for (int l = _tree.Nodes.Count - 1; l >= 0; l--)
			{
				TreeNode language = _tree.Nodes[l];
				for (int c = language.Nodes.Count - 1; c >= 0; c--)
				{
					TreeNode category = language.Nodes[c];
					for (int i = category.Nodes.Count - 1; i >= 0; i--)
					{
						if (string.Compare(((CommandInfo)category.Nodes[i].Tag).FileName, fileName, true) == 0)
						{
							category.Nodes.RemoveAt(i);
						}
					}
					if (category.Nodes.Count == 0) category.Remove();
				}
				if (language.Nodes.Count == 0) language.Remove();
			}
		}

		public void Refresh(ICommandFile file)
		{
			Remove(file.FileName);
			Add(file);
		}

		public void Sort()
		{
			_tree.Sort();
		}

		public void Expand()
		{
			_tree.ExpandAll();
		}

		/// <summary>
		/// Checks the node of the language ("CS", "VB" or "Common") of a project that was opened.
		/// </summary>
		public void CheckLanguage(string language)
		{
			foreach (TreeNode node in _tree.Nodes)
			{
				if (string.Compare(node.Text, language, true) == 0)
				{
					node.Checked = true;
				}
			}
		}

		private static TreeNode GetNode(TreeNodeCollection nodes, string text, string defaultText)
		{
			text = string.IsNullOrEmpty(text) ? defaultText : text;
			foreach (TreeNode node in nodes)
			{
				if (node.Text == text) return node;
			}
			return nodes.Add(text);
		}
	}
}

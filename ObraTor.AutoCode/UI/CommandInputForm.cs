using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObraTor.AutoCode.UI
{
	/// <summary>
	/// Box where the user types a command line when the editor line holds none: Enter hides it and
	/// raises OnCommandInput with the text, Escape hides it without raising.
	/// </summary>
	[ComVisible(false)]
	public class CommandInputForm : Form
	{
		public delegate void CommandInputHandler(string commandText);

		public event CommandInputHandler OnCommandInput;

		private TextBox _commandText;

		[DllImport("User32.dll", SetLastError = true)]
		static extern bool GetWindowInfo(IntPtr hWnd, ref WINDOWINFO info);

		public CommandInputForm()
		{
			_commandText = new TextBox();
			_commandText.Dock = DockStyle.Fill;
			Controls.Add(_commandText);

			Text = "AutoCode 2008";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(400, _commandText.PreferredHeight);
		}

		/// <summary>
		/// Shows the box owned by the IDE's main window.
		/// </summary>
		public void Show(EnvDTE.DTE dte)
		{
			_commandText.Text = string.Empty;
			if (!Visible)
			{
				Show(new WinHandle((int)dte.MainWindow.HWnd));
			}
			Activate();
			_commandText.Focus();
		}

		/// <summary>
		/// Shows the box over the top left corner of the editor pane hWnd.
		/// </summary>
		public void Show(EnvDTE.DTE dte, IntPtr hWnd)
		{
			WINDOWINFO info = new WINDOWINFO();
			info.cbSize = (uint)Marshal.SizeOf(typeof(WINDOWINFO));
			if (GetWindowInfo(hWnd, ref info))
			{
				StartPosition = FormStartPosition.Manual;
				Location = new Point(info.rcClient.Left, info.rcClient.Top);
			}
			Show(dte);
		}

		/// <summary>
		/// The single-line text box leaves Enter and Escape to the form.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Enter:
					string commandText = _commandText.Text;
					Hide();
					if (commandText.Trim() != string.Empty && OnCommandInput != null)
					{
						OnCommandInput(commandText);
					}
					return true;
				case Keys.Escape:
					Hide();
					return true;
			}
			return base.ProcessDialogKey(keyData);
		}
	}
}

/*
 * Builds the two folders where command files are looked for: a "Commands" folder beside this
 * assembly for all users, and one under the current user's Personal folder. Both are set once in
 * the constructor and can be replaced through the properties.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;


namespace ObraTor.AutoCode
{
	[ComVisible(false)]
	public class CatalogSettings
	{
        string ACVERSION = "2008";
		string _allUsersPath;
		string _currentUserPath;

		public CatalogSettings()
		{
			_allUsersPath = Path.GetDirectoryName(this.GetType().Assembly.Location);
			_allUsersPath = Path.Combine(_allUsersPath, "Commands");

			_currentUserPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// The combined segment is "AutoCode 2008\Commands", so the result nests two folders,
			// such as Personal\AutoCode 2008\Commands.
			_currentUserPath = Path.Combine(_currentUserPath, "AutoCode " + ACVERSION + "\\Commands");
		}


		public string AllUsersPath
		{
			get { return _allUsersPath; }
			set { _allUsersPath = value; }
		}

		internal string CurrentUserPath
		{
			get { return _currentUserPath; }
			set { _currentUserPath = value; }
		}

	}
}

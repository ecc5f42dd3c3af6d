/*
 * Holds a command's descriptive values together with the file it is tied to, as a plain object
 * whose properties can all be read and set. It can be built empty and filled through setters, or
 * filled in one step from an ICommand.
 */
using System.Runtime.InteropServices;
using ObraTor.AutoCode.Commands;


namespace ObraTor.AutoCode.UI
{
	[ComVisible(false)]
	public class CommandInfo
	{
		string _name;
        int _priority;

		string _shortcut;
		string _languageCategory;
		string _category;
		string _description;
		string _usage;
		string _author;
		string _helpUrl;

		string _fileName;

        /// <summary>
        /// Leaves every string null and Priority 0 until the setters are used.
        /// </summary>
        public CommandInfo()
        {
        }

		/// <summary>
		/// Reads each value from cmd once, so later changes to cmd do not show here; cmd must not
		/// be null, since its first property is read at once.
		/// </summary>
		public CommandInfo(ICommand cmd, string fileName)
		{
			_name = cmd.Name;
			_priority = cmd.Priority;
			_shortcut = cmd.Shortcut;
			_languageCategory = cmd.LanguageCategory;
			_category = cmd.Category;
			_description = cmd.Description;
			_usage = cmd.Usage;
			_author = cmd.Author;
			_helpUrl = cmd.HelpUrl;

			// The file name does not come from cmd; it is stored exactly as the caller passes it,
			// null included.
			_fileName = fileName;
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public int Priority
		{
			get { return _priority; }
			set { _priority = value; }
		}

        public string Shortcut
		{
			get { return _shortcut; }
			set { _shortcut = value; }
		}

		public string LanguageCategory
		{
			get { return _languageCategory; }
			set { _languageCategory = value; }
		}

		public string Category
		{
			get { return _category; }
			set { _category = value; }
		}

        public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

        public string Usage
		{
			get { return _usage; }
			set { _usage = value; }
		}

		public string Author
		{
			get { return _author; }
			set { _author = value; }
		}

		public string HelpUrl
		{
			get { return _helpUrl; }
			set { _helpUrl = value; }
		}

		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

	}
}

using System.Collections.Generic;
using System.IO;
using DevEnv;
using ObraTor.AutoCode.Catalog;
using Xunit;

namespace ObraTor.AutoCode.Tests
{
	public class CatalogTests
	{
		private readonly List<string> _events = new List<string>();
		private readonly CommandCatalog _catalog;
		private readonly string _folder;

		public CatalogTests()
		{
			_catalog = new CommandCatalog(null, null, new DevOutputWindowPane("test").As<EnvDTE.OutputWindowPane>());
			// Only the change type and bare file name are recorded, so the assertions do not
			// depend on the random temp folder.
			_catalog.OnCommandCatalogChanged += delegate(object source, CommandCatalogChangedEventArgs args) { _events.Add(args.ChangeType + " " + Path.GetFileName(args.ItemName)); };
			// Each test gets its own random folder with a fresh copy of the template, so one
			// test's deletes or edits cannot reach another.
			_folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(_folder);
			File.Copy(Path.Combine("Commands", "Property.autox"), Path.Combine(_folder, "Property.autox"));
		}

		[Fact]
		public void LoadCommandsHoldsBackEventsThatLaterChangesRaise()
		{
			_catalog.AllUsersPath = _folder;
			_catalog.LoadCommands();
			Assert.Single(_catalog.Commands);
			// Loading from the all-users folder adds the command but raises no change event.
			Assert.Empty(_events);

			_catalog.Add(Path.Combine("Commands", "Field.autox"));
			// Removing a file the catalog never held gives null and raises no event.
			Assert.Null(_catalog.Remove(Path.Combine(_folder, "Unknown.autox")));
			Assert.Equal(new[] { "FileAdded Field.autox" }, _events);
			Assert.Equal(new[] { "Property", "Field" }, _catalog.Commands.ConvertAll(c => c.Name));
		}

		[Fact]
		public void RefreshOfVanishedFileDropsItsCommands()
		{
			string file = Path.Combine(_folder, "Property.autox");
			_catalog.Add(file);
			File.Delete(file);

			// Refreshing a file that no longer exists gives null and drops its commands, yet still
			// raises a Refreshed event.
			Assert.Null(_catalog.Refresh(file));
			Assert.Empty(_catalog.Commands);
			Assert.False(_catalog.Exists(file));
			Assert.Equal(new[] { "FileAdded Property.autox", "Refreshed Property.autox" }, _events);
		}
	}
}

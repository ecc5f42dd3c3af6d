/*
 * Tests the installer's extra actions and the schema shipped with the templates. The install test
 * points the ProductDir registry value at a temporary product folder and creates the add-in and
 * file-type keys. It then runs Install, the after-install step and Uninstall, checks the copied
 * files and registry values, and puts back any previous ProductDir. The schema test reads every
 * sample template with validation, then shows that one changed value fails.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Win32;
using ObraTor.AutoCode.Setup;
using Xunit;

namespace ObraTor.AutoCode.Tests
{
	public class SetupTests
	{
		private const string VsKey = @"SOFTWARE\Microsoft\VisualStudio\9.0\Setup\VS";
		private const string AddInKey = @"SOFTWARE\Microsoft\VisualStudio\9.0\Addins\AutoCode2008";

		/// <summary>Calls the steps as the framework's Installer does.</summary>
		private class Setup : ExtraActions
		{
			/// <summary>
			/// Exposes the protected OnAfterInstall, so the test can run that step apart from
			/// Install and expect the exception its last step throws.
			/// </summary>
			public void RunAfterInstall(IDictionary state)
			{
				OnAfterInstall(state);
			}
		}

		[Fact]
		public void InstallCopiesFilesAndSetsKeysThenUninstallRemovesCopies()
		{
			string productDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string publicAssemblies = Path.Combine(productDir, "Common7", "IDE", "PublicAssemblies");
			string schemas = Path.Combine(productDir, "Xml", "Schemas");
			Directory.CreateDirectory(publicAssemblies);
			Directory.CreateDirectory(schemas);
			string targetDir = AppDomain.CurrentDomain.BaseDirectory;
			object previousProductDir = Registry.LocalMachine.CreateSubKey(VsKey).GetValue("ProductDir");
			// Ends with a separator, and the expected devenv path below is built from the same
			// form.
			Registry.LocalMachine.CreateSubKey(VsKey).SetValue("ProductDir", productDir + Path.DirectorySeparatorChar);
			Registry.LocalMachine.CreateSubKey(AddInKey).Close();
			// Creates the open-command and DefaultIcon keys for each of the four file types before
			// the install runs.
			foreach (string type in new[] { "autocs", "autovb", "autovj", "autox" })
			{
				Registry.ClassesRoot.CreateSubKey(@"AutoCode." + type + @"\DefaultIcon").Close();
				Registry.ClassesRoot.CreateSubKey(@"AutoCode." + type + @"\shell\Open\Command").Close();
			}

			try
			{
				Setup setup = new Setup();
				setup.Context = new InstallContext();
				setup.Context.Parameters["targetdir"] = targetDir;
				setup.Context.Parameters["allusers"] = "1";
				Hashtable state = new Hashtable();
				setup.Install(state);
				// Install writes the target folder as the add-in's SatelliteDLLPath.
				Assert.Equal(targetDir, Registry.LocalMachine.OpenSubKey(AddInKey).GetValue("SatelliteDLLPath"));

				// The last step opens the post-setup page, which this machine cannot do.
				Assert.ThrowsAny<Win32Exception>(() => setup.RunAfterInstall(state));
				string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				Assert.True(Directory.Exists(Path.Combine(personal, "AutoCode 2008", "Commands")));
				Assert.True(File.Exists(Path.Combine(publicAssemblies, "ObraTor.AutoCode.Commands.dll")));
				Assert.True(File.Exists(Path.Combine(schemas, "AutoCode3.0.xsd")));
				// A DefaultIcon value takes the form "file,index"; here the file is the resource
				// assembly in the target folder's 1033 subfolder.
				Assert.Equal(Path.Combine(targetDir, @"1033\ObraTor.AutoCode.Resources.dll") + ",4", Registry.ClassesRoot.OpenSubKey(@"AutoCode.autox\DefaultIcon").GetValue(""));
				// The open command is the quoted devenv.exe under Common7\IDE of the product
				// folder, followed by /dde.
				Assert.Equal("\"" + Path.Combine(productDir + Path.DirectorySeparatorChar, @"Common7\IDE\devenv.exe") + "\" /dde", Registry.ClassesRoot.OpenSubKey(@"AutoCode.autocs\shell\Open\Command").GetValue(""));

				// Uninstall removes both copied files; the test does not check the Commands folder
				// under Personal afterwards.
				setup.Uninstall(state);
				Assert.False(File.Exists(Path.Combine(publicAssemblies, "ObraTor.AutoCode.Commands.dll")));
				Assert.False(File.Exists(Path.Combine(schemas, "AutoCode3.0.xsd")));
			}
			finally
			{
				if (previousProductDir != null) Registry.LocalMachine.CreateSubKey(VsKey).SetValue("ProductDir", previousProductDir);
			}
		}

		[Fact]
		public void SampleTemplatesAreValidAgainstShippedSchema()
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.Schema;
			// A null target namespace makes the set take the namespace from the schema file
			// itself.
			settings.Schemas.Add(null, "AutoCode3.0.xsd");
			// No handler is attached yet, so a validation error throws
			// XmlSchemaValidationException, and reading each file to the end fails the test on any
			// invalid template.
			foreach (string template in Directory.GetFiles("Commands", "*.autox"))
			{
				using (XmlReader reader = XmlReader.Create(template, settings))
				{
					while (reader.Read())
					{
					}
				}
			}

			// The handler rethrows each event's exception, so an error still throws, and a warning
			// now throws too.
			settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs args) { throw args.Exception; };
			// "Middle" is a value the schema does not accept for codePoint.
			string broken = File.ReadAllText(Path.Combine("Commands", "Property.autox")).Replace("codePoint=\"StartOfSelection\"", "codePoint=\"Middle\"");
			Assert.Throws<XmlSchemaValidationException>(() =>
			{
				using (XmlReader reader = XmlReader.Create(new StringReader(broken), settings))
				{
					while (reader.Read())
					{
					}
				}
			});
		}
	}
}

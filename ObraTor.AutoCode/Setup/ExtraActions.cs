/*
 * Custom setup actions for a Visual Studio 9.0 add-in, run by the installer framework because of
 * RunInstaller(true). Install writes the target directory into the add-in's registry key before
 * the base install. OnAfterInstall then creates the documents folders, copies the commands
 * assembly and an XSD schema into the Visual Studio product directory, registers icons and open
 * commands for four file types, and opens a post-setup web page. Uninstall deletes two add-in
 * commands through an automation instance of the IDE and removes the copied files.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace ObraTor.AutoCode.Setup
{
   [ComVisible(false)]
   [RunInstaller(true)]
   public class ExtraActions : Installer
   {
      #region --- constants ---
      const string COMMON_DLL = "ObraTor.AutoCode.Commands.dll";
      /// <summary>
      /// Relative to targetdir. SetRegistryKeys uses it as the icon source and appends a resource
      /// index after a comma.
      /// </summary>
      const string RESRCE_DLL = @"1033\ObraTor.AutoCode.Resources.dll";
	  const string ADDIN_GUID = "{ACD82C5F-6A9E-4CDE-BF1D-3E7E286D2020}";
      /// <summary>
      /// Its ProductDir value is the Visual Studio install root, which CopyExtraFiles,
      /// SetRegistryKeys and RemoveExtraFiles each read to build their paths.
      /// </summary>
      const string REG_VSPATH = @"SOFTWARE\Microsoft\VisualStudio\9.0\Setup\VS";
      /// <summary>
      /// ProgID that RemoveCommands uses to start an automation instance of the IDE.
      /// </summary>
      const string VS_PROG_ID = "VisualStudio.DTE.9.0";
      #endregion

      #region --- fields ---
      string ACVERSION = "2008";
      /// <summary>
      /// Fully qualified command names, looked up by name in the DTE Commands collection during
      /// uninstall.
      /// </summary>
      string FULL_CMD1 = "AutoCode2008.Execute";
      string FULL_CMD2 = "AutoCode2008.Catalog";
      #endregion

      #region --- constructors ---

      public ExtraActions()
      {
      }

      #endregion

      #region --- overridden methods ---

      public override void Install(IDictionary stateSaver)
      {
         // allusers arrives as a string from the setup context, and only the exact value "1"
         // counts as true.
         bool forAllUsers = Context.Parameters["allusers"] == "1";
         SetCodeBase(forAllUsers);
         base.Install(stateSaver);
      }

      protected override void OnAfterInstall(IDictionary savedState)
      {
         // CopyExtraFiles and SetRegistryKeys let exceptions escape, for example when the Visual
         // Studio key is absent, and that skips the later steps and the page launch. The folder
         // creation before them swallows its own errors.
         CreateMyDocumentsFolder();
         CopyExtraFiles();
         SetRegistryKeys();
         // The page address carries the add-in version and the current culture name, e.g. en-US,
         // as query values. Process.Start opens it with the system's default handler.
         string url = string.Format("http://www.addin-vendor.example/autocode30/postsetup.aspx?ver={0}&lan={1}",AddInClass.Version,CultureInfo.CurrentCulture.Name);
         Process.Start(url);
         base.OnAfterInstall(savedState);
      }

      protected override void OnBeforeUninstall(IDictionary savedState)
      {
         base.OnBeforeUninstall(savedState);
      }

      public override void Uninstall(IDictionary savedState)
      {
         bool forAllUsers = Context.Parameters["allusers"] == "1";
         // Both helpers catch all their own exceptions, so base.Uninstall runs even when they
         // fail.
         RemoveCommands();
         RemoveExtraFiles();
         base.Uninstall(savedState);
      }

      #endregion
   
      #region --- helper methods ---
      
      private void SetCodeBase(bool allUsers)
      {
         string folder = Context.Parameters["targetdir"];
		 
		 // Stores targetdir as SatelliteDLLPath under the add-in's key. SetLocalMachine opens that
		 // key rather than creating it, so the key must already exist.
		 SetLocalMachine(@"SOFTWARE\Microsoft\VisualStudio\9.0\Addins\AutoCode2008","SatelliteDLLPath", folder);
      }

      private void CreateMyDocumentsFolder()
      {
         // Creates the app folder and its Commands subfolder under the documents folder of the
         // user running setup. Every error is ignored so that setup continues.
         try
         {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string appFolder = Path.Combine(path, "AutoCode "+ACVERSION);
            string commandsFolder = Path.Combine(appFolder, "Commands");
            if (!Directory.Exists(appFolder))
            {
               Directory.CreateDirectory(appFolder);
            }
            if (!Directory.Exists(commandsFolder))
            {
               Directory.CreateDirectory(commandsFolder);
            }

         }
         catch
         {
         }
      }

      private void CopyExtraFiles()
      {
         RegistryKey rkey = Registry.LocalMachine.OpenSubKey(REG_VSPATH);
         // A missing key or value makes this throw, which fails the post-install step.
         string dte2Folder = (string)rkey.GetValue("ProductDir");
         rkey.Close();
         string folder = Context.Parameters["targetdir"];
         // Overwrite is true, so a reinstall replaces existing copies in PublicAssemblies and the
         // schema folder.
         File.Copy(Path.Combine(folder, COMMON_DLL), Path.Combine(dte2Folder, @"Common7\IDE\PublicAssemblies\ObraTor.AutoCode.Commands.dll"), true);
		 File.Copy(Path.Combine(folder, "AutoCode3.0.xsd"), Path.Combine(dte2Folder, @"Xml\Schemas\AutoCode3.0.xsd"), true);
      }

      /// <summary>
      /// Moves a folder recursively. Each file is copied only when the destination has no file of
      /// that name, and the source file is deleted either way, so existing destination files win.
      /// Subfolders are processed depth-first and the emptied source folder is removed last,
      /// because a non-recursive Directory.Delete needs it to be empty.
      /// </summary>
      private void MoveFolder(string folder, string destFolder)
      {
         if (!Directory.Exists(destFolder))
         {
            Directory.CreateDirectory(destFolder);
         }

         string[] files = Directory.GetFiles(folder, "*.*", SearchOption.TopDirectoryOnly);
         string path;
         foreach (string file in files)
         {
            path = Path.Combine(destFolder, Path.GetFileName(file));
            if (!File.Exists(path))
            {
               File.Copy(file, path, false);
            }
            File.Delete(file);
         }
         string[] dirs = Directory.GetDirectories(folder);
         foreach (string dir in dirs)
         {
            MoveFolder(dir, Path.Combine(destFolder, Path.GetFileName(dir)));
         }
         Directory.Delete(folder);
      }

      private void SetRegistryKeys()
      {
         RegistryKey rkey = Registry.LocalMachine.OpenSubKey(REG_VSPATH);
         string dte2Folder = (string)rkey.GetValue("ProductDir");
         rkey.Close();
         string folder = Context.Parameters["targetdir"];
         string asmpath = Path.Combine(folder, RESRCE_DLL);

         // The number after the comma selects an icon resource in the resources assembly, 1 to 4
         // for the four file types. For example, autocs gets
         // "<targetdir>\1033\ObraTor.AutoCode.Resources.dll,1".
         SetClassesRootKey(@"AutoCode.autocs\DefaultIcon", "", asmpath + ",1");
         SetClassesRootKey(@"AutoCode.autovb\DefaultIcon", "", asmpath + ",2");
         SetClassesRootKey(@"AutoCode.autovj\DefaultIcon", "", asmpath + ",3");
         SetClassesRootKey(@"AutoCode.autox\DefaultIcon", "", asmpath + ",4");

         // The quoted devenv.exe path plus /dde serves as the one open command for all four types.
         string fullpath = "\"" + Path.Combine(dte2Folder, @"Common7\IDE\devenv.exe") + "\" /dde";
         SetClassesRootKey(@"AutoCode.autocs\shell\Open\Command", "", fullpath);
         SetClassesRootKey(@"AutoCode.autovb\shell\Open\Command", "", fullpath);
         SetClassesRootKey(@"AutoCode.autovj\shell\Open\Command", "", fullpath);
         SetClassesRootKey(@"AutoCode.autox\shell\Open\Command", "", fullpath);
      }

      private void RemoveCommands()
      {
         try
         {
            // The outer catch covers an unregistered ProgID or an instance that fails to start.
            Type t = Type.GetTypeFromProgID(VS_PROG_ID);
            EnvDTE.DTE dte = Activator.CreateInstance(t) as EnvDTE.DTE;

            // Each deletion has its own catch, so a missing first command does not stop the second
            // deletion.
            try
            {
               EnvDTE.Command cmd = dte.Commands.Item(FULL_CMD1, 0);
               cmd.Delete();
            }
            catch
            {
            }

            try
            {
               EnvDTE.Command cmd = dte.Commands.Item(FULL_CMD2, 0);
               cmd.Delete();
            }
            catch
            {
            }

            // Shuts down the IDE instance that was started for this cleanup.
            dte.Quit();
         }
         catch
         {
         }
      }

      private void RemoveExtraFiles()
      {
         try
         {
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(REG_VSPATH);
            string dte2Folder = (string)rkey.GetValue("ProductDir");
            rkey.Close();
            string folder = Context.Parameters["targetdir"];
            // Deletes only the two copies made by CopyExtraFiles, and leaves the files in
            // targetdir to the installer.
            File.Delete(Path.Combine(dte2Folder, @"Common7\IDE\PublicAssemblies\ObraTor.AutoCode.Commands.dll"));
            File.Delete(Path.Combine(dte2Folder, @"Xml\Schemas\AutoCode3.0.xsd"));
         }
         catch
         {
         }
      }

      private void SetClassesRootKey(string key, string name, string value)
      {
         // Opens the key for writing without creating it, so a missing key yields null and
         // SetValue then throws. An empty name writes the key's default value.
         RegistryKey rkey = Registry.ClassesRoot.OpenSubKey(key, true);
         rkey.SetValue(name, value);
         rkey.Close();
      }
      private void SetLocalMachine(string key, string name, string value)
      {
        // Same open-and-write pattern under HKEY_LOCAL_MACHINE, used for the add-in's
        // SatelliteDLLPath.
        RegistryKey rkey = Registry.LocalMachine.OpenSubKey(key, true);
        rkey.SetValue(name, value);
        rkey.Close();
      }
      #endregion
   }
}

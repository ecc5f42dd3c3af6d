/*
 * Keeps one process-wide settings object that is read from and written to AutoCode.config, in an
 * "AutoCode 2008" folder under the user's personal documents folder. The static constructor calls
 * Load once before first use, so CatalogSettings has a holder object from then on. A missing file,
 * a failed deserialization or any error escaping Load falls back to a default BaseSettings. Save
 * writes the same object back through XmlSerializer, with BaseSettings as the XML root.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace ObraTor.AutoCode
{
   [ComVisible(false)]
   internal class Settings
   {
      #region --- constants ---
      private const string ACVERSION = "2008";
      #endregion
      
      #region --- static fields ---
      /// <summary>
      /// Shared holder for all settings. Load replaces it wholesale, CatalogSettings reads through
      /// it and Save serializes it.
      /// </summary>
      private static BaseSettings _settings;
      #endregion

      #region --- static constructor ---
      static Settings()
      {
         // Catches anything Load lets through, such as an IO error while opening the file, so type
         // initialization itself does not fail.
         try
         {
            Load();
         }
         catch
         {
            _settings = new BaseSettings();
         }
      }

      #endregion

      #region --- properties ---

      private static string SettingsFileName
      {
         get
         {
            // Computed on every access, and it creates the folder as a side effect, so even a read
            // of this path ensures the directory exists.
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            path = Path.Combine(path, "AutoCode "+ACVERSION);
            if(!Directory.Exists(path))
            {
               Directory.CreateDirectory(path);
            }
            return Path.Combine(path, "AutoCode.config");
         }
      }

      #endregion
    
      #region --- methods ---

      public static CatalogSettings CatalogSettings
      {
         get { return _settings.CatalogSettings; }
      }

      public static void Load()
      {
         if (File.Exists(SettingsFileName))
         {
            // Errors while opening the stream are not caught here and reach the caller, or the
            // static constructor's catch. Only deserialization errors are printed and replaced by
            // defaults.
            using (FileStream fs = new FileStream(SettingsFileName, FileMode.Open))
            {
               try
               {
                  XmlSerializer xs = new XmlSerializer(typeof(BaseSettings));
                  _settings = (BaseSettings)xs.Deserialize(fs);
               }
               catch (Exception ex)
               {
                  Console.WriteLine(ex);
                  _settings = new BaseSettings();
               }
            }
         }
         else
         {
            _settings = new BaseSettings();
         }
      }

      /// <summary>
      /// FileMode.Create truncates first, so a failed serialization leaves a partial file; the error
      /// is passed on to the caller and the in-memory settings stay.
      /// </summary>
      public static void Save()
      {
         using (FileStream fs = new FileStream(SettingsFileName, FileMode.Create))
         {
            try
            {
               XmlSerializer xs = new XmlSerializer(typeof(BaseSettings));
               xs.Serialize(fs, _settings);
               fs.Close();
            }
            catch (Exception ex)
            {
               Console.WriteLine(ex);
               throw;
            }
         }
      }


      #endregion
   }

   /// <summary>
   /// The root element in the file is AutoCodeSettings. XmlSerializer rebuilds this type through
   /// its public parameterless constructor and the read-write property.
   /// </summary>
   [XmlRoot("AutoCodeSettings")]
   [ComVisible(false)]
   public class BaseSettings
   {
      private CatalogSettings _catalogSettings;

      public BaseSettings()
      {
         // A fresh CatalogSettings means both a new default object and a file that lacks this
         // element still give a non-null value.
         _catalogSettings = new CatalogSettings();
      }

      public CatalogSettings CatalogSettings
      {
         get { return _catalogSettings; }
         set { _catalogSettings = value; }
      }
   }
}

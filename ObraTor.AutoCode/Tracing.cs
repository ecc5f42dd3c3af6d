/*
 * Appends timestamped lines to autocode.log in the "AutoCode 2008" documents folder. The static
 * constructor empties the log once per process by opening it with append set to false and closing
 * it again. Trace reopens the file in append mode for each message and closes it afterwards, so no
 * handle stays open between calls.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace ObraTor.AutoCode
{
   [ComVisible(false)]
   public static class Tracing
   {
      private const string ACVERSION = "2008";
      private static StreamWriter _writer;
      private static string _fileName;

      static Tracing()
      {
         try
         {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            path = Path.Combine(path, "AutoCode "+ACVERSION);
            if (!Directory.Exists(path))
            {
               Directory.CreateDirectory(path);
            }
            _fileName = Path.Combine(path, "autocode.log");
            _writer = new StreamWriter(_fileName, false);
            _writer.Close();
         }
         catch
         {
         }
      }

      public static void Trace(string message)
      {
         _writer = new StreamWriter(_fileName, true);
         // Each line holds the local time from DateTime.Now.ToString(), a tab and then the
         // message.
         _writer.WriteLine("{0}\t{1}", System.DateTime.Now.ToString(), message);
         _writer.Flush();
         _writer.Close();

      }
   }
}

/*
 * Turns an Icon or a Bitmap into a COM picture object through AxHost.GetIPictureDispFromPicture,
 * which is protected and so can only be reached from a subclass. The icon overload converts to a
 * bitmap first.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObraTor.AutoCode.UI
{
   [ComVisible(false)]
   public class PictureConverter : AxHost
   {
      public PictureConverter()
         : base("52D64AAC-29C1-4EC8-BB3A-336F0D3D77CB")
      {

      }

      public static object Convert(System.Drawing.Icon icon)
      {
         System.Drawing.Bitmap bmp = icon.ToBitmap();
         return Convert(bmp);
      }

      public static object Convert(System.Drawing.Bitmap bmp)
      {
         return AxHost.GetIPictureDispFromPicture(bmp);
      }
   }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using stdole;

namespace MFGInterop
{
    /// <summary>
    /// Turns the add-in's images into the OLE pictures that the host takes for icons. Off Windows
    /// there is no OLE, and the picture is the stand-in of stubs/stdole that holds the image.
    /// </summary>
    internal sealed class PictureDispConverter : AxHost
    {
        private PictureDispConverter() : base(string.Empty)
        {
        }

        public static IPictureDisp ToIPictureDisp(Image image) =>
            System.Environment.OSVersion.Platform == PlatformID.Win32NT
                ? (IPictureDisp)GetIPictureDispFromPicture(image)
                : new StdPicture(image);

        public static IPictureDisp ToIPictureDisp(Icon icon) => ToIPictureDisp(icon.ToBitmap());
    }
}

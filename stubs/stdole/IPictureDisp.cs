// Stand-in for the OLE automation type library (stdole): the picture interface through which the
// CAD host takes button and browser icons. The stand-in host keeps the object as it is handed in.
namespace stdole
{
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPictureDisp
    {
    }
}

namespace stdole
{
    /// <summary>
    /// A picture off Windows, where OLE makes none: it holds the image it was made from.
    /// </summary>
    public class StdPicture : IPictureDisp
    {
        public StdPicture(System.Drawing.Image image) => Image = image;

        public System.Drawing.Image Image { get; }
    }
}

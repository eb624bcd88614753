// Stand-in for the library client's record of a library in the content center: the name the
// library is attached under on the content server.
namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class LibInfo
    {
        public string AttachName { get; set; }
    }
}

// Stand-in for the content server's security context (a signed-in session). The session here is
// to the local library store: the folder that the content-service stand-in keeps libraries in.
namespace CCServerProxies.Security
{
    public class SecurityContext
    {
        public SecurityContext(string storeFolder)
        {
            StoreFolder = storeFolder;
        }

        public string StoreFolder { get; }
    }
}

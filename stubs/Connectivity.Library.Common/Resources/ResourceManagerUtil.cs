// Stand-in for the library client's shared resources: the strings and images that its dialogs
// read by name, from Strings.resx beside this file.
using System.Resources;

namespace Connectivity.Library.Common.Resources
{
    public class ResourceManagerUtil
    {
        private static readonly ResourceManager s_resources =
            new ResourceManager("Connectivity.Library.Common.Resources.Strings", typeof(ResourceManagerUtil).Assembly);

        public string GetString(string name)
        {
            return s_resources.GetString(name);
        }

        public object GetObject(string name)
        {
            return s_resources.GetObject(name);
        }
    }
}

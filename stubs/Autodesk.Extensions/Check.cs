// Stand-in for the vendor's shared extensions library: the argument checks that the cloud
// clients call.
using System;

namespace Autodesk.Extensions
{
    public static class Check
    {
        public static void IsNotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void IsNotNullOrWhitespace(string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException($"'{name}' is null, empty or white space.", name);
        }
    }
}

// Stand-in for the CAD host: the in-memory name-value map and the object list that the host hands
// to add-ins (1-based, as the host's collections are), which the stand-in's other lists build on.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Inventor.InMemory
{
    public partial class NameValueMap : Inventor.NameValueMap
    {
        private readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public int Count => entries.Count;

        /// <summary>Setting a new name adds it; reading a missing name fails, as the host's map does.</summary>
        public object this[string Name]
        {
            get
            {
                var index = entries.FindIndex(e => e.Key == Name);
                if (index < 0)
                    throw new COMException($"The name-value map holds no value named '{Name}'.", unchecked((int)0x80070057));
                return entries[index].Value;
            }
            set
            {
                var index = entries.FindIndex(e => e.Key == Name);
                if (index < 0)
                    entries.Add(new KeyValuePair<string, object>(Name, value));
                else
                    entries[index] = new KeyValuePair<string, object>(Name, value);
            }
        }

        public IEnumerator GetEnumerator() => entries.Select(e => e.Value).GetEnumerator();
    }

    public partial class ObjectsEnumerator : Inventor.ObjectsEnumerator
    {
        private readonly List<object> items;

        public ObjectsEnumerator(IEnumerable items) => this.items = items.Cast<object>().ToList();

        /// <summary>An empty list, for the collections that the stand-in or an add-in fills.</summary>
        protected ObjectsEnumerator() : this(new object[0])
        {
        }

        public int Count => items.Count;
        public object this[int Index] => items[Index - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

// Stand-in for the CAD host: a document's properties as part 007 reads and edits them, kept in the
// document file's "PropertySets" section (see PropertySetsAndDesignViews.cs). Every document has the set
// of custom properties, "Inventor User Defined Properties", whose internal name is the OLE id of
// user-defined properties. A value that starts with '=' is an expression in which <Name> stands for
// the value of another property of the set, e.g. "=<Part Number>-<Revision Number>".
// A property's id is its place in its set (1-based).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Inventor.InMemory
{
    public partial class Document
    {
        internal const string CustomPropertySetName = "Inventor User Defined Properties";

        [OnDeserialized]
        private void OnDocumentDeserialized(StreamingContext context)
        {
            if (!propertySets.ContainsKey(CustomPropertySetName))
                propertySets[CustomPropertySetName] = new Dictionary<string, object>();
        }
    }

    public partial class PropertySet
    {
        public string InternalName => Name == Document.CustomPropertySetName ? "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}" : Name;
        public int Count => values.Count;

        /// <summary>The property of that name, or at that 1-based place; a missing one fails.</summary>
        public Inventor.Property this[object Index] =>
            Index is int place ? new Property(values.Keys.ElementAt(place - 1), values)
            : values.ContainsKey((string)Index) ? new Property((string)Index, values)
            : throw new ArgumentException($"The property set '{Name}' has no property '{Index}'.");

        /// <summary>Adds a property; a name the set already has fails.</summary>
        public Inventor.Property Add(object PropValue, object Name = null, object PropId = null)
        {
            var name = (string)Name ?? $"Property{values.Count + 1}";
            if (values.ContainsKey(name))
                throw new ArgumentException($"The property set '{this.Name}' already has a property '{name}'.");
            values[name] = PropValue;
            return new Property(name, values);
        }
    }

    public partial class Property
    {
        internal Dictionary<string, object> Owner { get; }

        public int PropId => Owner.Keys.ToList().IndexOf(Name) + 1;

        /// <summary>The value; an expression's value has the other properties' values put in.</summary>
        public object Value
        {
            get => Owner[Name] is string text && text.StartsWith("=")
                ? Regex.Replace(text.Substring(1), "<([^>]+)>", match => Owner.TryGetValue(match.Groups[1].Value, out var value) ? Convert.ToString(value) : match.Value)
                : Owner[Name];
            set => Owner[Name] = value;
        }

        /// <summary>The expression ("=..."), or the value as text for a plain value.</summary>
        public string Expression
        {
            get => Convert.ToString(Owner[Name]);
            set => Owner[Name] = value;
        }

        public void Delete()
        {
            if (!Owner.Remove(Name))
                throw new InvalidOperationException($"The property '{Name}' was deleted already.");
        }
    }
}

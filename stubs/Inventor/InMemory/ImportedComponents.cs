// Stand-in for the CAD host: the components that an assembly imports from a data exchange, as part
// 006 (MFGInterop) imports them and checks them for updates. An assembly's file lists them, each
// naming the occurrence that places it, e.g.
//   { "ComponentDefinition": {
//       "Occurrences": [ { "Name": "Exchange:1", "File": "Exchange.iam" } ],
//       "ImportedComponents": [ { "Urn": "https://exchange.example/exchange/v1/exchanges/E1?filters=...",
//                                 "VersionData": "urn:version:1", "Occurrence": "Exchange:1" } ] } }
// Importing adds the component and an occurrence that places no file: the exchange's geometry and
// version data are not read here. The update-available mark that an add-in sets is kept in memory
// and written to standard error, where the host marks the component in its browser.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    /// <summary>An assembly is also the host's document interface that events hand on.</summary>
    public partial class AssemblyDocument : Inventor._AssemblyDocument
    {
    }

    public partial class AssemblyComponentDefinition
    {
        [JsonProperty(nameof(ImportedComponents))]
        internal List<ImportedDataExchangeComponent> ImportedComponentList { get; private set; } = new List<ImportedDataExchangeComponent>();

        public Inventor.ImportedComponents ImportedComponents => new ImportedComponents(this);

        internal void AddOccurrence(ComponentOccurrence occurrence)
        {
            occurrence.Assembly = Owner;
            occurrences.Add(occurrence);
        }
    }

    /// <summary>An occurrence is imported when an imported component of its assembly names it.</summary>
    public partial class ComponentOccurrence
    {
        public object ImportedComponent => Assembly?.ComponentDefinition.ImportedComponentList.FirstOrDefault(c => c.Occurrence == Name);
        public bool IsAssociativelyImported => ImportedComponent != null;
        public bool HasAssociativeImportedComponent => ImportedComponent != null;
    }

    public partial class ImportedComponents : Inventor.ImportedComponents
    {
        private readonly AssemblyComponentDefinition definition;

        public ImportedComponents(AssemblyComponentDefinition definition) => this.definition = definition;

        public int Count => definition.ImportedComponentList.Count;

        public IEnumerator GetEnumerator() => definition.ImportedComponentList.ToList().GetEnumerator();

        /// <summary>An import of the exchange at that address; one that is no address finds no exchange and fails.</summary>
        public Inventor.ImportedComponentDefinition CreateDataExchangeDefinition(string Urn, Inventor.NameValueMap Options = null)
        {
            if (!Uri.IsWellFormedUriString(Urn, UriKind.Absolute))
                throw new ArgumentException($"No data exchange is found at '{Urn}'.", nameof(Urn));
            return new ImportedDataExchangeDefinition { Urn = Urn, EditData = (string)((NameValueMap)Options)?.ValueOr("EditData", null) };
        }

        /// <summary>Imports the exchange: the component, and an occurrence that places it.</summary>
        public Inventor.ImportedComponent Add(Inventor.ImportedComponentDefinition Definition)
        {
            var import = (ImportedDataExchangeDefinition)Definition;
            var occurrence = new ComponentOccurrence { Name = $"Exchange:{definition.ImportedComponentList.Count + 1}" };
            definition.AddOccurrence(occurrence);
            var component = new ImportedDataExchangeComponent
            {
                Urn = import.Urn,
                EditData = import.EditData,
                Occurrence = occurrence.Name,
            };
            definition.ImportedComponentList.Add(component);
            return component;
        }
    }

    public partial class ImportedDataExchangeDefinition : Inventor.ImportedComponentDefinition
    {
        public string Urn { get; set; }

        /// <summary>The import page's data, from the options.</summary>
        public string EditData { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class ImportedDataExchangeComponent : Inventor.ImportedDataExchangeComponent
    {
        [JsonProperty]
        public string Urn { get; set; }

        /// <summary>The version of the exchange that was imported.</summary>
        [JsonProperty]
        public string VersionData { get; set; }

        [JsonProperty]
        public bool SuppressLinkToFile { get; set; }

        /// <summary>The import page's data, kept so that the import can be edited.</summary>
        [JsonProperty]
        public string EditData { get; set; }

        /// <summary>The name of the occurrence that places the component.</summary>
        [JsonProperty]
        public string Occurrence { get; set; }

        /// <summary>Whether the exchange has a newer version; unknown until an add-in marks it.</summary>
        public bool? UpdateAvailable { get; private set; }

        /// <summary>Only the update-available mark ("UpdateAvailable": "1" or "0") is taken; the geometry is not modelled.</summary>
        public void Update(Inventor.NameValueMap Options = null)
        {
            if (!(Options is NameValueMap options && options.Contains("UpdateAvailable")))
                return;
            UpdateAvailable = (string)options["UpdateAvailable"] == "1";
            Console.Error.WriteLine($"[host] imported component {Urn}: {(UpdateAvailable.Value ? "update available" : "up to date")}");
        }
    }
}

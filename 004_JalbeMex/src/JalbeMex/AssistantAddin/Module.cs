using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace JalbeMex.AssistantAddin
{
    internal static class Module
    {
        /// <summary>
        /// The add-in's strings (Resources/Strings.resx) by key.
        /// </summary>
        public static IReadOnlyDictionary<string, object> Resources { get; } =
            new ResourceManager("JalbeMex.AssistantAddin.Resources.Strings", typeof(Module).Assembly)
                .GetResourceSet(CultureInfo.InvariantCulture, true, true)
                .Cast<DictionaryEntry>()
                .ToDictionary(entry => (string)entry.Key, entry => entry.Value);
    }

    internal static class AssistantContext
    {
        /// <summary>
        /// The panel that last spoke to the add-in; notifications go to it.
        /// </summary>
        public static string PanelId { get; set; }
    }
}

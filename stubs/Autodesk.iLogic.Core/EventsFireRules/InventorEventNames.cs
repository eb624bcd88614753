// Stand-in for the rules engine's display names of events, written from the callers in part 003.
using System.Text;

namespace Autodesk.iLogic.Core.EventsFireRules
{
    /// <summary>
    /// Display names of <see cref="InventorEventCode"/> values.
    /// </summary>
    public static class InventorEventNames
    {
        /// <summary>
        /// The event's name without the "On" prefix, its words spaced: OnOpenDocument gives
        /// "Open Document".
        /// </summary>
        public static string GetName(InventorEventCode eventCode)
        {
            var code = eventCode.ToString();
            var name = new StringBuilder();
            for (int i = 2; i < code.Length; i++)
            {
                if (i > 2 && char.IsUpper(code[i]))
                    name.Append(' ');
                name.Append(code[i]);
            }
            return name.ToString();
        }
    }
}

/*
 * Extends the part-collection walk to occurrence patterns and to single pattern elements. Each
 * occurrence they hold is handed to the ComponentOccurrence overload, which applies the visibility
 * checks and recurses into subassemblies.
 */
using System.Collections.Generic;
using Inventor;

namespace MFGInterop.Extensions
{
    public static class OccurrencePatternExtensions
    {
        public static void GetPartOccurrences(this OccurrencePattern occurrencePattern, System.Collections.Generic.List<ComponentOccurrence> partOccurrences)
        {
            foreach (var occurrencePatternElement in occurrencePattern.OccurrencePatternElements)
            {
                // Items that are not OccurrencePatternElement, and elements with no occurrences,
                // are skipped instead of causing an error.
                var elemOccurrences = (occurrencePatternElement as OccurrencePatternElement)?.Occurrences;
                if (elemOccurrences != null)
                {
                    foreach (ComponentOccurrence occurrence in elemOccurrences)
                    {
                        occurrence.GetPartOccurrences(partOccurrences);
                    }
                }
            }
        }

        public static void GetPartOccurrences(this OccurrencePatternElement occurrencePatternElement, System.Collections.Generic.List<ComponentOccurrence> partOccurrences)
        {
            // A null element is tolerated through the null-conditional and adds nothing.
            var occurrences = occurrencePatternElement?.Occurrences;
            if (occurrences != null)
            {
                foreach (ComponentOccurrence occurrence in occurrences)
                {
                    occurrence.GetPartOccurrences(partOccurrences);
                }
            }
        }
    }
}

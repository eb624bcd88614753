/*
 * Counts how many entries in a document's current selection are usable occurrences. Each of the
 * three selection types gets its own visibility or suppression test.
 */
using Inventor;

namespace MFGInterop.Extensions
{
    internal static class DocumentExtensions
    {
        /// <summary>
        /// Selected occurrences are ComponentOccurrence, OccurrencePattern, and OccurrencePatternElement.
        /// </summary>
        public static int SelectedOccurrenceCount(this Document document)
        {
            int count = 0;
            foreach (object select in document.SelectSet)
            {
                // Objects of any other type in the selection set match no case and are not
                // counted. A pattern counts once as a whole, whatever number of elements it has.
                switch (select)
                {
                    case ComponentOccurrence occurrence:
                        if (occurrence.IsQualifiedOccurrence())
                        {
                            ++count;
                        }
                        break;

                    case OccurrencePattern occurrencePattern:
                        if (occurrencePattern.Visible &&
                            occurrencePattern.Suppressed == AssocSuppressedEnum.kNotSuppressed)
                        {
                            ++count;
                        }
                        break;

                    case OccurrencePatternElement occurrencePatternElement:
                        if (!occurrencePatternElement.Suppressed)
                        {
                            ++count;
                        }
                        break;
                }
            }

            return count;
        }
        
    }
}

/*
 * Classifies assembly occurrences as usable parts or subassemblies, and collects the part
 * occurrences below an occurrence by recursion. An occurrence qualifies only when its reference
 * resolves, its definition has the requested type, and it is visible, not suppressed, not excluded
 * and enabled.
 */
using System;
using Inventor;

namespace MFGInterop.Extensions
{
    internal static class ComponentOccurrenceExtensions
    {
        private static bool IsOccurrenceT<T>(this ComponentOccurrence occ)
        {
            try
            {
                // A missing reference returns false before Definition is read.
                if (occ?.ReferencedDocumentDescriptor?.ReferenceMissing == true)
                {
                    return false;
                }
                if (occ?.Definition is T)
                {
                    return occ.Visible && !occ.Suppressed && !occ.Excluded &&
                           occ.Enabled;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the host API is logged and becomes false, so callers never
                // receive it.
                LogFile.Log(ex.ToString());
            }
            return false;
        }

        public static bool IsPartOccurrence(this ComponentOccurrence occ)
        {
            return occ.IsOccurrenceT<PartComponentDefinition>();
        }

        public static bool IsAssemblyOccurrence(this ComponentOccurrence occ)
        {
            return occ.IsOccurrenceT<AssemblyComponentDefinition>();
        }

        public static bool IsQualifiedOccurrence(this ComponentOccurrence occ)
        {
            return occ.IsPartOccurrence() || occ.IsAssemblyOccurrence();
        }

        /// <summary>
        /// A subassembly that fails the checks is not descended into, so its parts are left out.
        /// Parts are appended in traversal order, with no duplicate check.
        /// </summary>
        public static void GetPartOccurrences(this ComponentOccurrence occurrence, System.Collections.Generic.List<ComponentOccurrence> partOccurrences)
        {
            if (occurrence.IsPartOccurrence())
            {
                partOccurrences.Add(occurrence);
            }
            else if (occurrence.IsAssemblyOccurrence())
            {
                foreach (ComponentOccurrence subOcc in occurrence.SubOccurrences)
                {
                    subOcc.GetPartOccurrences(partOccurrences);
                }
            }
        }
    }
}

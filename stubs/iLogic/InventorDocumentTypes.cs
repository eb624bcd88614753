// Stand-in for the rules engine's document-type flags (namespace iLogic), written from the callers
// in part 003.
using System;

namespace iLogic
{
    /// <summary>
    /// The document types a list of event rules applies to; All is every type.
    /// </summary>
    [Flags]
    public enum InventorDocumentTypes
    {
        Part = 1,
        Assembly = 2,
        Drawing = 4,
        All = Part | Assembly | Drawing
    }
}

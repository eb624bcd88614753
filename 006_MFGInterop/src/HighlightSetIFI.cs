using System.Collections.Generic;
using System.Linq;
using MFGInterop.FDX;
using Inventor;

namespace MFGInterop;

// IPC commands to FusionEnvPlugin can trigger creation of a new document of best fit
// but will then clear the selection set & prehighlighting to focus Inventor on that new document
// As a result, only during a CreateEdit or DataExchange command will highlighting & XRef be supported
// The IFI itself maintains the document & command context
internal static class HighlightSetIFI
{
    /// <summary>
    /// One pair of sets, bound to _document; switching documents deletes the old sets before new
    /// ones are made.
    /// </summary>
    private static HighlightSet _highlightSet;
    private static HighlightSet _selectSet;
    private static Document _document;

    // To support simple assembly rotations or undo operations that don't change the active document, IDW need to maintain the context of
    // highlight and select sets. Inventor won't re-present them, if switching out to the IDW and back without a true doc change.
    private static HighlightSet _undoHighlightSet;
    private static HighlightSet _undoSelectSet;
    private static Document _undoDocument;
    /// <summary>
    /// When false, Update does nothing and leaves the current sets unchanged.
    /// </summary>
    public static bool Allow { get; set; } = true;

    public static void Update(Document doc, object toHighlight, ObjectsEnumerator toUnHighlight)
    {
        if (!Allow)
        {
            return;
        }

        // The sets belong to a document, so a document change needs fresh sets, or the ones saved
        // by CleanForUndo for that document.
        if (doc != _document)
        {
            _document = doc;

            _highlightSet?.Delete();
            _selectSet?.Delete();


            // Restores the sets saved by CleanForUndo rather than adding new ones, then drops the
            // saved copy so it is used only once.
            if (doc == _undoDocument)
            {
                _selectSet = _undoSelectSet;
                _highlightSet = _undoHighlightSet;
                _undoSelectSet = null;
                _undoHighlightSet = null;
                _undoDocument = null;
            }
            else
            {
                _highlightSet = _document.HighlightSets.Add();
                _highlightSet.Color = MFGInteropAddInServer.Instance.InventorApplication.ActiveColorScheme.HighlightColor;

                _selectSet = _document.HighlightSets.Add();
                _selectSet.Color = MFGInteropAddInServer.Instance.InventorApplication.ActiveColorScheme.PrimarySelectColor;
            }

        }

        //latest selection state has been sent, but only pre-highlight is sent on mouse hover
        HashSet<object> unSelectedHS = new HashSet<object>();
        // Items just unselected may still be listed in the document SelectSet during the event, so
        // they are skipped below.
        if (toUnHighlight != null)
        {
            foreach (object o in toUnHighlight)
            {
                unSelectedHS.Add(o);
            }
        }

        // Pre-highlight is rebuilt from scratch each call; a null toHighlight simply leaves it
        // empty.
        _highlightSet.Clear();

        if (toHighlight != null)
        {
            ObjectsEnumerator objects = ExtractOccurrencesOfInterest(_document, toHighlight);
            AddEntities(_highlightSet, objects);
        }

        // The select set is rebuilt from the document selection so it always mirrors it, minus the
        // just-unselected items.
        _selectSet.Clear();
        foreach (object o in _document.SelectSet)
        {
            if (unSelectedHS.Contains(o))
                continue;

            ObjectsEnumerator selectedOccs = ExtractOccurrencesOfInterest(_document, o);
            AddEntities(_selectSet, selectedOccs);
        }
    }

    // Inventor API does not fire an undo (application or document) event so this must be called from any 
    // Command for which undo is supported. Presently: Create|Edit and ReplacePart which the latter does not support doc context
    // Marine Assemblies have been shown to reconnect the highlights after the OnDocumentOpen has been triggered and so will work around this issue

    public static void CleanForUndo(Document doc)  
    {
        // Only the document being tracked is parked; the sets are kept, not deleted, so Update can
        // reuse them.
        if (doc == _document)
        {
            _undoSelectSet = _selectSet;
            _undoHighlightSet = _highlightSet;
            _undoDocument = _document;

            _selectSet = null;
            _highlightSet = null;
            _document = null;
        }
    }

    /// <summary>
    /// Deletes the sets but leaves any undo copy in place.
    /// </summary>
    public static void Clean()
    {
        _selectSet?.Delete();
        _selectSet = null;

        _highlightSet?.Delete();
        _highlightSet = null;

        _document = null;
    }

    public static void Clean(Document doc)
    {
        if (doc == _document)
        {
            Clean();
        }
    }

    private static void AddEntities(HighlightSet hs, ObjectsEnumerator objects)
    {
        // Skips empty input because building a collection for nothing is not needed.
        if (objects == null || objects.Count == 0)
            return;

        ObjectCollection items = MFGInteropAddInServer.Instance.InventorApplication.TransientObjects.CreateObjectCollection(objects);
        hs.AddMultipleItems(items);
    }

    private static ObjectsEnumerator ExtractOccurrencesOfInterest(Document doc, object preSelectEntity)
    {
        // Entities with no stored data model produce null, and so add nothing.
        IFINodePersistData persistData = CommandUtil.ReadDataModel(doc, preSelectEntity);
        if (null != persistData)
        {
            return DocumentUtils.GetObjectsFromRefKeys(doc, persistData.SelectedOccsKeys);
        }

        return null;
    }
}

/*
 * Caches the derived part documents opened for each editing document, grouped by a node key, so a
 * later request for the same editing document and key can reuse an open part. AddDerivedDocument
 * updates three maps together: the nested document/key/part sets, the per-document file paths, and
 * a running add order. GetDerivedDocument reads the sets and uses the add order to return the
 * newest part that is still open. The cleanup methods release part references, delete the recorded
 * files and drop the entries. CloseAll does the same for every editing document and then closes
 * all application documents.
 */
using Autodesk.InventorAddins.Common;
using Inventor;
using System.Collections.Generic;
using System.Linq;

namespace MFGInterop
{
    /// <summary>
    /// Outer key is the editing document, inner key is the node key, and each value is the set of
    /// derived parts added under that pair.
    /// </summary>
    public sealed class DerivedDocumentCaches : Dictionary<Document, Dictionary<string, HashSet<PartDocument>>>
    {
        /// <summary>
        /// For each editing document, the file paths of its derived parts, recorded when they are
        /// added. Cleanup deletes files from this set rather than from the document objects, which
        /// may already be released or closed.
        /// </summary>
        private readonly Dictionary<Document, HashSet<string>> _derivedDocumentPaths = new();

        /// <summary>
        /// Order in which each derived part was last added, so lookups can pick the newest one.
        /// </summary>
        private readonly Dictionary<PartDocument, long> _addedOrder = new();

        /// <summary>
        /// Pre-incremented before each use, so the first add gets order 1. Parts with no recorded
        /// order sort as 0, which places them before any added part.
        /// </summary>
        private long _addCounter;

        public void AddDerivedDocument(Document editingDoc, string ifiNodeKey, PartDocument derivedDoc)
        {
            if (derivedDoc == null || editingDoc == null || string.IsNullOrEmpty(ifiNodeKey))
                return;

            // A part that is already closed is never cached, so it gets no add order and no path
            // entry.
            if (FwDocumentUtils.IsClosed(derivedDoc as Document))
                return;

            string derivedDocPath = derivedDoc.FullDocumentName;
            // Adding the same part again keeps one entry in its set but still moves it to the
            // newest position. For example, if A is added (1), then B (2), then A again (3), a
            // lookup under that key returns A.
            _addedOrder[derivedDoc] = ++_addCounter;

            // The inner dictionary and set are created on first use for each editing document and
            // node key.
            if (ContainsKey(editingDoc))
            {
                if (this[editingDoc].ContainsKey(ifiNodeKey))
                {
                    this[editingDoc][ifiNodeKey].Add(derivedDoc);
                }
                else
                {
                    this[editingDoc].Add(ifiNodeKey, new HashSet<PartDocument> { derivedDoc });
                }
            }
            else
            {
                Dictionary<string, HashSet<PartDocument>> dictFromNodeKeyToDerived = new() { { ifiNodeKey, new HashSet<PartDocument> { derivedDoc } } };

                Add(editingDoc, dictFromNodeKeyToDerived);
            }

            // The path set is filled for every editing document that gets a cache entry.
            // CleanUpDerivedParts indexes it directly and relies on this.
            if (_derivedDocumentPaths.ContainsKey(editingDoc))
                _derivedDocumentPaths[editingDoc].Add(derivedDocPath);
            else
                _derivedDocumentPaths.Add(editingDoc, new HashSet<string> { derivedDocPath });
        }

        public PartDocument? GetDerivedDocument(Document editingDoc, string ifiNodeKey)
        {
            if (editingDoc == null || string.IsNullOrEmpty(ifiNodeKey))
                return null;

            if (this.ContainsKey(editingDoc))
            {
                if (this[editingDoc].ContainsKey(ifiNodeKey))
                {
                    // HashSet keeps no insertion order, so the recorded add order picks the newest
                    // entry that is still open.
                    PartDocument? derivedDoc = this[editingDoc][ifiNodeKey]
                        .Where(d => !FwDocumentUtils.IsClosed(d as Document))
                        .OrderBy(d => _addedOrder.TryGetValue(d, out long order) ? order : 0)
                        .LastOrDefault();

                    // Cached documents closed since they were added are skipped; if none is open
                    // it counts as a miss.
                    if (derivedDoc != null)
                        return derivedDoc;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the first open cached part whose file name matches is handled, whichever node key
        /// it sits under. It is released, removed from its set and its add order, its file is
        /// deleted, and its path is dropped. If any of these steps throws, the later steps are
        /// skipped and the error is swallowed.
        /// </summary>
        public void CleanUpDerivedPart(Document parentDoc, string derivedPartFileName)
        {
            if (this.ContainsKey(parentDoc))
            {
                foreach (KeyValuePair<string, HashSet<PartDocument>> pair in this[parentDoc])
                {
                    foreach (PartDocument derivedDoc in pair.Value)
                    {
                        if (!FwDocumentUtils.IsClosed(derivedDoc as Document) && derivedDoc.FullFileName == derivedPartFileName)
                        {
                            try
                            {
                                derivedDoc.ReleaseReference();
                                pair.Value.Remove(derivedDoc);
                                _addedOrder.Remove(derivedDoc);
                                CommandUtil.DeleteFile(derivedPartFileName);
                                _derivedDocumentPaths[parentDoc].Remove(derivedPartFileName);
                            }
                            catch
                            {
                            }

                            // The method returns right after handling the match, so the
                            // enumeration never continues over a set that has just been modified.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases every open derived part of the editing document and forgets the add order of
        /// every part, including closed ones. It then deletes all recorded files and removes both
        /// cache entries. If the document has no entry, nothing happens.
        /// </summary>
        public void CleanUpDerivedParts(Document parentDoc)
        {
            if (this.ContainsKey(parentDoc))
            {
                foreach (KeyValuePair<string, HashSet<PartDocument>> pair in this[parentDoc])
                {
                    foreach (PartDocument derivedDoc in pair.Value)
                    {
                        _addedOrder.Remove(derivedDoc);
                        if (!FwDocumentUtils.IsClosed(derivedDoc as Document))
                        {
                            try
                            {
                                derivedDoc.ReleaseReference();
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                foreach (var file in _derivedDocumentPaths[parentDoc])
                    CommandUtil.DeleteFile(file);

                Remove(parentDoc);
                _derivedDocumentPaths.Remove(parentDoc);
            }
        }

        public void CloseAll()
        {
            // if there is no derived document cached, return.
            if (this.Count == 0)
                return;

            // Close all the derived documents.
            foreach (var parentDocPair in this)
            {
                foreach (KeyValuePair<string, HashSet<PartDocument>> nodeKeyPair in parentDocPair.Value)
                {
                    foreach (var derivedDoc in nodeKeyPair.Value)
                    {
                        if (!FwDocumentUtils.IsClosed(derivedDoc as Document))
                        {
                            try
                            {
                                derivedDoc.ReleaseReference();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            // If closing the application documents throws, the method returns before deleting
            // files and clearing the maps. The cache entries and temporary files then remain.
            try
            {
                // release all the remain references.
                MFGInteropAddInServer.Instance.InventorApplication.Documents.CloseAll(true);
            }
            catch
            {
                return;
            }

            // delete the tmp files.
            foreach (var parentDocPaths in _derivedDocumentPaths)
                foreach (var file in parentDocPaths.Value)
                    CommandUtil.DeleteFile(file);

            // clear the cache.
            Clear();
            _derivedDocumentPaths.Clear();
            _addedOrder.Clear();
        }
    }
}

/*
 * Carries the data for an IFI update upload: the node's persisted data, the update and edit flags,
 * and an optional derived part document.
 */
using Inventor;

namespace MFGInterop
{
    public sealed class UpdateRequestData : UploadRequestDataBase
    {
        public IFINodePersistData PersistData;

        //Optional data
        public readonly bool IsUpdate;
        public readonly bool Edit;

        // Optional data for tracking derived assemblies
        public PartDocument DerivedPartDoc;


        public UpdateRequestData(Document editingDocument, bool bUpdate, IFINodePersistData persistData, bool edit = false)
            : base(editingDocument, null)
        {
            IsUpdate = bUpdate;
            PersistData = persistData;
            // persistData must not be null; its node name fills the base class field.
            IFINodeInternalName = persistData.IFINodeInternalName;
            Edit = edit;
        }
    }
}

/*
 * Turns Inventor objects of one document into string reference keys and binds such strings back to
 * objects. Both directions share one key context, which is created lazily on first use unless a
 * caller sets it. Any failure yields an empty string or null instead of an exception.
 */
using System;

namespace MFGInterop
{
    public sealed class RefKeyMgr
    {
        public RefKeyMgr(Inventor.Document doc)
        {
            _inventorDoc = doc;
        }

        public int RefKeyContext
        {
            get
            {
                // 0 means "no context yet". A context is created on the first read and then
                // reused; setting 0 makes the next read create a new one.
                if (_referenceKeyContext == 0)
                {
                    _referenceKeyContext = _inventorDoc.ReferenceKeyManager.CreateKeyContext();
                }
                return _referenceKeyContext;
            }
            set { _referenceKeyContext = value; }
        }

        public string GetObjectRefKey(Object invObject)
        {
            try
            {
                Inventor.ReferenceKeyManager referenceKeyManager = _inventorDoc.ReferenceKeyManager;
                byte[] key = new byte[0];
                dynamic dynReferenceKeyManager = referenceKeyManager;
                // The call is bound at run time through dynamic, and the key array is filled
                // through ref.
                dynReferenceKeyManager.GetReferenceKey(invObject, ref key, RefKeyContext);
                
                return referenceKeyManager.KeyToString(key);
            }
            catch (Exception)
            {
                // Any failure, including a missing document, returns an empty string.
                return string.Empty;
            }
        }

        public Object GetObjectFromRefKey(String strRefKey)
        {
            try
            {
                Inventor.ReferenceKeyManager referenceKeyManager = _inventorDoc.ReferenceKeyManager;
                byte[] key = new byte[0];

                referenceKeyManager.StringToKey(strRefKey, ref key);

                Object resultObject = referenceKeyManager.BindKeyToObject(ref key, RefKeyContext, out Object context);
                // When binding yields a collection, the first item (1-based) is returned, or null
                // if the collection is empty.
                return (resultObject is Inventor.ObjectCollection coll) ? (coll.Count > 0 ? coll[1] : null) : resultObject;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private readonly Inventor.Document _inventorDoc;
        private int _referenceKeyContext = 0;
    }
}

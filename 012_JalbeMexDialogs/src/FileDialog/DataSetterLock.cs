/*
 * Keeps a process-wide count of active locks for each pair of control category and control id.
 * Constructing an instance increments that pair's count and Dispose decrements it. IsLocked
 * reports whether any instance for the pair is still undisposed, so wrapping code in a using block
 * keeps the pair locked for exactly that block.
 */
using System;
using System.Collections.Generic;

namespace JalbeMex.Dialogs.FileDialog
{
    internal class DataSetterLock : IDisposable
    {
        public DataSetterLock(int controlCategory, int controlId)
        {
            _controlCategory = controlCategory;
            _controlId = controlId;
            if (_controlIdToLockCount.ContainsKey((_controlCategory, _controlId)))
            {
                _controlIdToLockCount[(_controlCategory, _controlId)]++;
            }
            else
            {
                _controlIdToLockCount[(_controlCategory, _controlId)] = 1;
            }
        }
        
        public void Dispose()
        {
            if (_controlIdToLockCount.ContainsKey((_controlCategory, _controlId)))
            {
                _controlIdToLockCount[(_controlCategory, _controlId)]--;
            }
        }
        
        public static bool IsLocked(int controlCategory, int controlId)
        {
            if (_controlIdToLockCount.ContainsKey((controlCategory, controlId)) &&
                _controlIdToLockCount[(controlCategory, controlId)] > 0)
            {
                return true;
            }
            return false;
        }
        
        private int _controlCategory;
        private int _controlId;
        /// <summary>
        /// Shared by every instance, and entries are never removed, so a pair whose locks have all
        /// been disposed stays in the dictionary with a count of zero.
        /// </summary>
        private static Dictionary<(int, int), int> _controlIdToLockCount = new Dictionary<(int, int), int>();
    }
}

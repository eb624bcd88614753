using JalbeMex.Dialogs.FileDialog;
using Xunit;

namespace InvDialogs.Tests
{
    public class DataSetterLockTests
    {
        [Fact]
        public void ControlIsLockedWhileAnyNestedLockIsOpen()
        {
            Assert.False(DataSetterLock.IsLocked(7, 1));
            // Locks nest per pair of numbers. The pair stays locked until the outermost lock is
            // disposed, and other pairs are never affected.
            using (new DataSetterLock(7, 1))
            {
                using (new DataSetterLock(7, 1))
                {
                    Assert.True(DataSetterLock.IsLocked(7, 1));
                }
                Assert.True(DataSetterLock.IsLocked(7, 1));
                Assert.False(DataSetterLock.IsLocked(7, 2));
                Assert.False(DataSetterLock.IsLocked(8, 1));
            }
            Assert.False(DataSetterLock.IsLocked(7, 1));
        }
    }
}

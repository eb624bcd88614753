using JalbeMex.Dialogs.FileDialog;
using Xunit;

// Mono's runtime can crash when test classes run in parallel and load the same classes at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InvDialogs.Tests
{
    public class DataSetterLockTests
    {
        [Fact]
        public void ControlIsLockedWhileAnyNestedLockIsOpen()
        {
            Assert.False(DataSetterLock.IsLocked(7, 1));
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

using EltaTo.Storage;
using Xunit;

namespace EltaTo.Tests
{
    public class StorageLocationShareTests
    {
        [Fact]
        public void SameLocationGivesTheSameShareName()
        {
            Assert.Equal(new StorageLocation("/media/usb0/").ShareName(), new StorageLocation("/media/usb0").ShareName());
            Assert.NotEqual(new StorageLocation("/media/usb0").ShareName(), new StorageLocation("/media/usb1").ShareName());
        }
    }
}

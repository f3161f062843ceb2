using Xunit;

namespace ImgurImageStorage.Tests
{
    public class ImgurStorageTests
    {
        [Fact]
        public void NewStorageHasNameDescriptionAndLogo()
        {
            var storage = new ImgurStorage();

            Assert.Equal("Imgur", storage.Name);
            Assert.Equal("Let users share images using imgur.com cloud service", storage.Description);
            Assert.Equal(32, storage.Logo.Width);
        }
    }
}

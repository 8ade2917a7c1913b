using System;
using System.Threading.Tasks;
using Elronia.Droid.DependencyServices;
using Elronia.Managers;
using Elronia.Models;
using Xamarin.Forms;
using Xunit;

namespace Elronia.Tests
{
    // A picture uploaded to the AppServer that stubs/servers/start runs, as the chat and the group page upload one,
    // comes back byte for byte from the large image URL the upload answers, downloaded as the app downloads a picture;
    // its small copy is there too. App.User is a static, so this runs in the database collection.
    [Collection("ElroniaDatabaseTests")]
    public class ImageUploadTests
    {
        static ImageUploadTests() => Forms.Init(new Android.App.Activity(), null);

        [Fact]
        public async Task AnUploadedImageDownloadsAsTheSameBytes()
        {
            App.User = new User { JidUser = ChatTests.NewPhone() };
            var bytes = new byte[3000];
            Random.Shared.NextBytes(bytes);
            string timeStamp = TimeStampManager.Instance.GetCurrentTimeStamp();

            var urls = await new ElroniaAPI().UploadImage(1, 30, timeStamp, timeStamp, Convert.ToBase64String(bytes), false);

            Assert.Equal(2, urls.Count);
            var images = new ImageManager_Droid();
            Assert.Equal(bytes, images.DownloadImageToImageBytes(urls[1]));
            Assert.NotEmpty(images.DownloadImageToImageBytes(urls[0]));
        }
    }
}

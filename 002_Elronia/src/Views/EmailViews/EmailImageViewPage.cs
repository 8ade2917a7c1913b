using Elronia.Models.EmailModels;
using Xamarin.Forms;

namespace Elronia.Views.EmailViews
{
    /// <summary>
    /// Shows an image attachment full width, scrollable: from its file when it has one, else from
    /// its Base64 content.
    /// </summary>
    public class EmailImageViewPage : ContentPage
    {
        public EmailImageViewPage(EmailAttachments attachment)
        {
            var image = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = GetImageSource(attachment)
            };

            Content = new ScrollView
            {
                Orientation = ScrollOrientation.Both,
                Content = image
            };
        }

        static ImageSource GetImageSource(EmailAttachments attachment)
        {
            if (!string.IsNullOrEmpty(attachment.FilePath))
            {
                // A FileImageSource passed on as text reads "File: <path>".
                var path = attachment.FilePath.StartsWith("File: ") ? attachment.FilePath.Substring("File: ".Length) : attachment.FilePath;
                return ImageSource.FromFile(path);
            }

            if (!string.IsNullOrEmpty(attachment.Base64String))
            {
                var bytes = System.Convert.FromBase64String(attachment.Base64String);
                return ImageSource.FromStream(() => new System.IO.MemoryStream(bytes));
            }

            return null;
        }
    }
}

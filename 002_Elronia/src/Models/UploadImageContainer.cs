/*
 * Groups a ChatMessage, a ChatImage, a file path and a Base64 string in one object.
 */
namespace Elronia.Models
{
	public class UploadImageContainer
	{
		public UploadImageContainer()
		{
		}

        public ChatMessage Message { get; set; }

        public ChatImage Image { get; set; }

        public string FilePath { get; set; }

        public string Base64 { get; set; }
	}
}

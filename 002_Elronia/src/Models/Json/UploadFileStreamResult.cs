/*
 * Upload reply with a code, a message and the uploaded file's URL.
 */
namespace Elronia.Models.Json
{
	public class UploadFileStreamResult
	{
		public int code { get; set; }

		public string msg { get; set; }

		public string fileurl { get; set; }
	}
}

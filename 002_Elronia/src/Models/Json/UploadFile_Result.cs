/*
 * Holds one result string that starts empty rather than null, kept in a plain backing field with
 * no notification.
 */
namespace Elronia.Models.Json
{
	public class UploadFile_Result
	{
		private string _uploadFileResult = "";

		public string UploadFileResult
		{
			get
			{
				return this._uploadFileResult;
			}
			set
			{
				this._uploadFileResult = value;
			}
		}
	}
}

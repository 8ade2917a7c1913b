/*
 * Converts Base64 text into bytes or files on the device, saved to local or temporary storage, and
 * checks whether a file exists.
 */
namespace Elronia.Interfaces.EmailInterfaces
{
    public interface IEmailFileManager 
    {
        /// <summary>
        /// 把Base64保存为本地文件
        /// </summary>
        /// <param name="base64string"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        string SaveBase64FileToLocalStorage(string base64string,string fileType);

        bool FileExist(string filePath);

        byte[] Base64StringToBytes(string base64String);

        string SaveBase64FileToTempStorage(string base64string, string fileType);

        /// <summary>
        /// Takes a file name, where the two Base64 save methods take a file type.
        /// </summary>
        string SaveFile(string base64string, string fileName);
    }
}

/*
 * Moves audio between four forms: files in the app's personal folder, byte arrays, base64 strings
 * and remote URLs. The saving methods get a new timestamped .aac path from
 * GenerateLocalStorageFilePath and write bytes there, either decoded from base64 or fetched by
 * DownloadAudioToAudioBytes. Reading goes the other way, from file to bytes to base64. Each method
 * catches its own exceptions, logs them through LogManager and returns an empty result instead of
 * throwing: an empty string, a zero-length array or false. Callers must test for those values.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Elronia.Interfaces;
using Elronia.Managers;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.AudioManager_Droid))]
namespace Elronia.Droid.DependencyServices
{
    public class AudioManager_Droid : IAudioManager
    {
        /// <summary>
        /// Every generated or resolved audio path starts here, in the platform's Personal special
        /// folder.
        /// </summary>
        readonly string LOCAL_STORAGE = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        //PRIVATE
        private string GenerateLocalStorageFilePath()
        {
            try
            {
                // The name is the local time from year down to milliseconds as 17 digits plus
                // .aac, so file names sort in creation order.
                var fileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".aac";
                return Path.Combine(LOCAL_STORAGE, fileName);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("GenerateLocalStorageFilePath ERROR: " + e.Message);
            }
            return "";
        }

        public byte[] FilePathToBytes(string filepath)
        {
            try
            {
                // The read runs on a pool thread and the caller blocks on Result. A failure inside
                // it surfaces there as an AggregateException, which the catch turns into an empty
                // array.
                var task = Task.Run(async () =>
                {
                    return await File.ReadAllBytesAsync(filepath);
                });
                return task.Result; ;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log ("AudioManager_Droid - FilePathToBytes ERROR: " + e.Message);
                // An empty array is the failure signal, but a real zero-byte file gives the same
                // result.
                return new byte[0];
            }
        }

        public string AudioBytesToBase64String(byte[] AudioData)
        {
            try
            {
                string AudioBase64 = Convert.ToBase64String(AudioData);
                return AudioBase64;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log ("AudioManager_Droid - AudioBytesToBase64String ERROR: " + e.Message);
                return "";
            }
        }

        public bool GetBase64StringsFromAudioFilepath(string filePath, out String AudioBase64)
        {
            // This is set before anything else, so the out value is empty on every false return.
            AudioBase64 = "";
            byte[] AudioData = null;
            try
            {
                AudioData = FilePathToBytes(filePath);
                // Zero length covers both a read failure and an empty file.
                if (AudioData.Length == 0)
                {
                    return false; //No need to continue since we didn't get a file
                }
                AudioBase64 = AudioBytesToBase64String(AudioData);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log ("AudioManager_Droid - GetBase64StringsFromAudioFilepath ERROR: " + e.Message);
                return false;
            }
            return true;
        }

        public string GetFullAudioPath(string fileName)
        {
            // Nothing checks that the file exists; the name is only joined to the folder.
            return Path.Combine(LOCAL_STORAGE, fileName);
        }

        public string SaveBase64AudioToLocalStorage(string base64AudioString)
        {
            string audioFilePath = "";

            try
            {
                audioFilePath = GenerateLocalStorageFilePath();
                // An empty path means name generation failed, and then an empty string is returned
                // without writing anything.
                if (!string.IsNullOrWhiteSpace(audioFilePath))
                {
                    // Invalid base64 throws here and lands in the catch, so no file is created and
                    // an empty path is returned.
                    byte[] AudioData = Convert.FromBase64String(base64AudioString);
                    
                    File.WriteAllBytes(audioFilePath, AudioData);
                }
            }
            catch (Exception ex)
            {
                //Couldn't create the audio file
                audioFilePath = "";
                LogManager.Instance.Log("AudioManager_Droid - SaveBase64AudioToLocalStorage ERROR: " + ex.Message);
            }

            return audioFilePath;
        }

        public string SaveUrlAudio(string url)
        {
            string audioFilePath = "";

            try
            {
                audioFilePath = GenerateLocalStorageFilePath();
                if (!string.IsNullOrWhiteSpace(audioFilePath))
                {
                    byte[] AudioData = DownloadAudioToAudioBytes(url);
                    // A failed download comes back as an empty array, and then no file is written.
                    if(AudioData.Length == 0)
                        return "";
                    File.WriteAllBytes(audioFilePath, AudioData);
                }
            }
            catch (Exception e)
            {
                //Couldn't create the audio file
                audioFilePath = "";
                LogManager.Instance.Log ("AudioManager_Droid - SaveUrlAudio ERROR");
            }

            return audioFilePath;
        }

        //This takes a url to a audio and returns the AudioBytes
        public byte[] DownloadAudioToAudioBytes(string url)
        {
            try
            {
                // A malformed URL throws here and gives the same empty array as a failed download.
                Uri uri = new Uri(url);
                WebClient client = new WebClient();
                byte[] AudioData = client.DownloadData(uri);
                client.Dispose();
                return AudioData;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log ("AudioManager_Droid - DownloadAudioToAudioBytes ERROR: " + e.Message);
                return new byte[0];
            }
        }
    }
}

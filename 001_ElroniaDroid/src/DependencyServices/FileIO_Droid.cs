/*
 * Gives shared code Android file access: appending to and reading text files in the app's personal
 * folder, measuring files and folder trees, reading bundled assets, and handing a file to another
 * app to view. One static lock serializes Read, Write, DeleteLogFile and ReadEmbeddedFile across
 * all instances. Write calls DeleteLogFile while holding that lock, which works because C# locks
 * are re-entrant on the same thread. Most methods log and return a fallback value instead of
 * throwing.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Content;
using Plugin.CurrentActivity;
using Plugin.Permissions.Abstractions;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Resx;
using Xamarin.Forms;
using Environment = Android.OS.Environment;


[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.FileIO_Droid))]
namespace Elronia.Droid.DependencyServices {
	public class FileIO_Droid : IFileIO {
		/// <summary>
		/// Static, so every instance resolves relative names against the same folder.
		/// </summary>
		static string LOCAL_STORAGE = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
		private static object locker = new object();
		/// <summary>
		/// Size limit that Write checks before each append.
		/// </summary>
		private const double MAX_FILE_SIZE_MB = 10;

		public async void OpenFile(string filepath) {
			try {
				// Returns quietly when storage permission is not granted; the other arguments only
				// shape the permission prompt.
				if (!await DeviceControlManager.Instance.CheckPermissionStatus(Permission.Storage, AppResources.AllowAccessStorage, true, AppResources.AllowAccessStorageReason)) {
					return;
				}
				
				Byte[] bytes = System.IO.File.ReadAllBytes(filepath);
				String fileName = Path.GetFileName(filepath);

				var state = Environment.ExternalStorageState;
				// The file is copied into the public Downloads folder so the viewer app can reach
				// it. A file there with the same name is overwritten.
				string folder = Environment.ExternalStorageDirectory.Path + "/" + Environment.DirectoryDownloads + "/";
				string file = System.IO.Path.Combine(folder, fileName);


				System.IO.File.WriteAllBytes(file, bytes);
				Java.IO.File f = new Java.IO.File(file);
				f.SetReadable(true);


				Android.Net.Uri outputFileUri;
				if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
					outputFileUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, "cn.cyrifen.im.fileprovider", f);
				else
					outputFileUri = Android.Net.Uri.FromFile(f);

				string mimeType = "";
				switch (Path.GetExtension(filepath).ToLower()) {
					case ".txt":
					case ".log":
						mimeType = "text/plain";
						break;
					case ".doc":
					case ".docx":
						mimeType = "application/msword";
						break;
					case ".pdf":
						mimeType = "application/pdf";
						break;
					case ".xls":
					case ".xlsx":
						mimeType = "application/vnd.ms-excel";
						break;
					case ".jpg":
					case ".jpeg":
						mimeType = "image/jpeg";
						break;
					case ".gif":
						mimeType = "image/gif";
						break;
					case ".png":
						mimeType = "image/png";
						break;
					case ".ppt":
						mimeType = "application/vnd.ms-powerpoint";
						break;
					case ".mp3":
						mimeType = "audio/mp3";
						break;
					case ".mp4":
						mimeType = "video/mp4";
						break;
					case ".rar":
						mimeType = "application/x-rar-compressed";
						break;
					case ".zip":
						mimeType = "application/zip";
						break;
					default:
						mimeType = "*/*";
						break;
				}

				Intent promptInstall = new Intent(Intent.ActionView);
				promptInstall.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);
				promptInstall.AddCategory(Intent.CategoryDefault);
				// Lets the receiving app read the content URI without holding storage permission
				// itself.
				promptInstall.AddFlags(ActivityFlags.GrantReadUriPermission);

				promptInstall.SetDataAndType(outputFileUri, mimeType);

				MainActivity.Current.StartActivity(promptInstall);
			} catch (Exception e) {
				LogManager.Instance.Log("FileIO_Droid - OpenFile ERROR: " + e.Message);

				// The alert is posted to the main thread because UI calls must run there.
				Device.BeginInvokeOnMainThread(async () => {
					await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.FileTypeNotSupportedError, AppResources.Confirm); 
				});
			}
		}

		public string Read(string fileName) {
			// Try lock on file operations.
			try {
				lock (locker) {
					string text = File.ReadAllText(Path.Combine(LOCAL_STORAGE, fileName));
					return text;
				}
			} catch (Exception e) {
				LogManager.Instance.Log("FileIO_Droid - Read ERROR: " + e.Message);
			}

			// Failure returns this text instead of throwing, so a caller cannot tell it apart from
			// a file that holds the same text.
			return "Error reading file";
		}

		public void Write(string fileName, string text) {
			// Try lock on file operations.
			try {
				lock (locker) {
					string filePath = Path.Combine(LOCAL_STORAGE, fileName);

					if (!File.Exists(filePath)) {
						File.Create(filePath).Dispose();
					}

					var fileInfo = new System.IO.FileInfo(filePath);

					// Size in megabytes before the append. For example, 11,534,336 bytes / 1024 /
					// 1024 = 11, which is over 10, so the file is deleted, recreated empty, and
					// then appended to. A single large append can still push the file past the
					// limit.
					if (((fileInfo.Length / 1024f) / 1024f) > MAX_FILE_SIZE_MB) {
						// Takes the same lock again, which the re-entrant lock allows.
						if (DeleteLogFile(fileName)) {
							File.Create(filePath).Dispose();
						}
					}

					File.AppendAllText(filePath, text);
				}
			} catch (Exception e) {
				LogManager.Instance.Log("FileIO_Droid - Write ERROR: " + e.Message);
			}
		}

		public long GetDatabaseSize(string path) {
			try {
				System.IO.FileInfo info = new System.IO.FileInfo(path);
				return info.Length;
			} catch (Exception e) {
				LogManager.Instance.Log("FileIO_Droid - GetDatabaseSize ERROR: " + e.Message);
			}

			// Also returned for a missing file, because FileInfo.Length throws in that case.
			return 0;
		}

		public long GetAppDataSize(string documentsPath = null) {
			long totalFilesize = 0;
			try {
				// A null or blank path starts at the personal folder; the recursive calls below
				// pass subdirectories.
				if (string.IsNullOrWhiteSpace(documentsPath)) {
					documentsPath = LOCAL_STORAGE;
				}

				if (System.IO.Directory.Exists(documentsPath)) {
					string[] files = System.IO.Directory.GetFiles(documentsPath);
					foreach (string filename in files) {
						if (File.Exists(filename)) {
							System.IO.FileInfo fi = new System.IO.FileInfo(filename);
							totalFilesize += fi.Length;
						}
					}

					string[] subDirectories = System.IO.Directory.GetDirectories(documentsPath);

					foreach (string subDirectory in subDirectories) {
						totalFilesize += GetAppDataSize(subDirectory);
					}
				}
			} catch (Exception) { }

			return totalFilesize;
		}

		public bool DeleteLogFile(string fileName) {
			try {
				lock (locker) {
					// File.Delete does not throw when the file is absent, so that case also
					// returns true.
					File.Delete(Path.Combine(LOCAL_STORAGE, fileName));
					return true;
				}
			} catch (Exception) {
				return false;
			}
		}

		public string ReadEmbeddedFile(string fileName) {
			try {
				lock (locker) {
					string text;
					// Reads from the APK's assets, not from LOCAL_STORAGE.
					using (var reader = new StreamReader(CrossCurrentActivity.Current.Activity.ApplicationContext.Assets.Open(fileName))) {
						text = reader.ReadToEnd();
					}

					return text;
				}
			} catch (Exception e) {
				return "Error reading file";
			}
		}

		public bool DoesFileExist(string filePath) {
			try {
				return System.IO.File.Exists(filePath);
			} catch (Exception e) { }
			return false;
		}

		public void LoopThroughFiles() {
			LoopThruFiles(null);
		}

		/// <summary>
		/// Walks the tree from the personal folder when given null, recursing into each
		/// subdirectory.
		/// </summary>
		public void LoopThruFiles(string documentsPath = null) {
			if (documentsPath == null) {
				documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			}

			if (System.IO.Directory.Exists(documentsPath)) {
				string[] files = System.IO.Directory.GetFiles(documentsPath);
				foreach (string filename in files) {
					if (File.Exists(filename)) {
						System.IO.FileInfo fi = new System.IO.FileInfo(filename);
					}
				}

				string[] subDirectories = System.IO.Directory.GetDirectories(documentsPath);
				foreach (string subDirectory in subDirectories) {
					LoopThruFiles(subDirectory);
				}
			}
		}

		public string GetLogFilePath() {
			try {
				return System.IO.Path.Combine(LOCAL_STORAGE, LogManager.Instance.LogFileName);
			} catch (Exception e) { }
			return string.Empty;
		}

		public string GetBaseUrl() {
			// Base URL under which a WebView loads files from the assets folder.
			return @"file:///android_asset/";
		}
	}
}

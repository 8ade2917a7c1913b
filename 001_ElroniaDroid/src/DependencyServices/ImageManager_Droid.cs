/*
 * Android image helpers for shared code: reading, downsampling and JPEG-encoding images,
 * converting between bytes and Base64, downloading images, and storing them in the app's personal
 * folder or the public DCIM folder. ResizeImage is the shared step behind the Base64 conversions.
 * FilePathToBytes and DownloadImageToImageBytes feed it or the save methods, and
 * GenerateLocalStorageFilePath names the files that are saved locally. Failures are logged and
 * reported as an empty string, an empty array, a zero size or false, not thrown.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Android;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Renderscripts;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Opengl;
using Android.Provider;
using Java.IO;
using Exception = System.Exception;
using File = System.IO.File;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;
using MediaStore = Android.Provider.MediaStore;
using Image = Android.Media.Image;
using Plugin.CurrentActivity;
using Plugin.Permissions.Abstractions;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using Xamarin.Auth;
using Xamarin.Forms;
using IOException = System.IO.IOException;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.ImageManager_Droid))]
namespace Elronia.Droid.DependencyServices {
	public class ImageManager_Droid : IImageManager {
		readonly string LOCAL_STORAGE = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

		public string GetFullImagePath(string fileName) {
			// A path already inside the personal folder is returned unchanged, so passing a full
			// path does not nest it a second time.
			if (fileName.StartsWith(LOCAL_STORAGE)) {
				return fileName;
			} else {
				return System.IO.Path.Combine(LOCAL_STORAGE, fileName);
			}
		}


		private string GenerateLocalStorageFilePath(string extension = ".jpg") {
			try {
				// The name is a 17-digit millisecond timestamp plus the extension. Two calls
				// within the same millisecond produce the same path.
				string dateString = DateTime.Now.ToString("yyyyMMddHHmmssfff") + extension;
				return System.IO.Path.Combine(LOCAL_STORAGE, dateString);
			} catch (Exception e) {
				LogManager.Instance.Log($"GenerateLocalStorageFilePath ERROR: {e.Message}");
			}

			return "";
		}


		public byte[] ResizeImage(byte[] imageData, float targetWidth, float targetHeight, bool shouldCrop = false) {
			try {
				// Load the bitmap size.
				BitmapFactory.Options options = new BitmapFactory.Options {InJustDecodeBounds = true};
				// This bounds-only decode fills OutWidth and OutHeight without allocating pixels.
				BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

				// Set sampling size.
				options.InSampleSize = Utils.CalculateInSampleSize(options, (int) targetWidth, (int) targetHeight);

				// Decode it for real.
				options.InJustDecodeBounds = false;
				Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

				if (shouldCrop) {
					// Cropping runs on the already subsampled bitmap.
					bitmap = Utils.CropBitmapCenter(bitmap);
				}

				using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream()) {
					// Always re-encoded as JPEG at quality 95, whatever the input format.
					bitmap.Compress(Bitmap.CompressFormat.Jpeg, 95, memoryStream);
					return memoryStream.ToArray();
				}
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - ResizeImage ERROR: {e.Message}");
				return new byte[0];
			}
		}

		public Xamarin.Forms.ImageSource Base64StringToXamarinImageSource(string base64String) {
			throw new NotImplementedException();
		}

		public string DownloadImageToBase64String(string url) {
			try {
				// A failed download returns an empty array, which encodes to an empty string.
				return Convert.ToBase64String(DownloadImageToImageBytes(url));
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - DownloadImageToBase64String ERROR: {e.Message}");
			}

			return "";
		}

		public byte[] DownloadImageToImageBytes(string url) {
			try {
				var uri = new System.Uri(url);

				var webClient = new System.Net.WebClient();
				// A synchronous download that blocks the calling thread until all the data
				// arrives.
				var thumbBytes = webClient.DownloadData(uri);
				webClient.Dispose(); //clean up the client to release the resource.

				return thumbBytes;
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - DownloadImageToImageBytes ERROR: {e.Message}");
			}

			return new byte[0];
		}

		public bool GetBase64StringsFromImageFilepath(string filepath, int thumbnailSize, int maxSize, out string smallImageBase64, out string imageBase64) {
			smallImageBase64 = "";
			imageBase64 = "";
			byte[] rawImageData = null;
			byte[] rawImageDataThumb = null;
			byte[] rawImageDataFull = null;

			try {
				rawImageData = FilePathToBytes(filepath);
				// FilePathToBytes returns an empty array when the file cannot be read.
				if (rawImageData.Length == 0) {
					return false;
				}

				// When the two sizes are equal, one center-cropped square serves as both the
				// thumbnail and the full image, which saves a second decode.
				if (thumbnailSize == maxSize) {
					rawImageDataThumb = ResizeImage(rawImageData, thumbnailSize, thumbnailSize, true);
					smallImageBase64 = ImageBytesToBase64String(rawImageDataThumb);
					imageBase64 = smallImageBase64;
				} else {
					rawImageDataThumb = ResizeImage(rawImageData, thumbnailSize, thumbnailSize, true);
					// The full image keeps its aspect ratio; only the thumbnail is cropped. A
					// failed resize gives an empty string here while the method still returns
					// true.
					rawImageDataFull = ResizeImage(rawImageData, maxSize, maxSize, false);

					smallImageBase64 = ImageBytesToBase64String(rawImageDataThumb);
					imageBase64 = ImageBytesToBase64String(rawImageDataFull);
				}
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - GetBase64StringsFromImageFilePath ERROR: {e.Message}");
				return false;
			}

			return true;
		}


		public string ImageFilePathToBase64String(string filePath, int maxPixelSize) {
			try {
				var rawImageData = FilePathToBytes(filePath);

				// No crop; the same limit applies to both width and height.
				var rawImageDataResized = ResizeImage(rawImageData, maxPixelSize, maxPixelSize);

				rawImageData = null;

				return ImageBytesToBase64String(rawImageDataResized);
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - ImageFilePathToBase64String ERROR: {e.Message}");
				return "";
			}
		}


		public string ImageBytesToBase64String(byte[] imageData) {
			try {
				return Convert.ToBase64String(imageData);
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - ImageBytesToBase64String ERROR: {e.Message}");
				return "";
			}
		}


		public byte[] FilePathToBytes(string filepath) {
			try {
				return File.ReadAllBytes(filepath);
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - FilePathToBytes ERROR: {e.Message}");
				return new byte[0];
			}
		}


		public void SetChatImageBackground(string resourceName) {
			try {
				if (string.IsNullOrWhiteSpace(resourceName)) {
					// Any non-blank name selects the same drawable, and the name's value is not
					// otherwise used. A blank name gives plain white.
					MainActivity.CurrentWindow.SetBackgroundDrawableResource(Resource.Color.white);
				} else {
					MainActivity.CurrentWindow.SetBackgroundDrawableResource(Resource.Drawable.background_blue);
				}
			} catch (Exception e) {
				LogManager.Instance.Log("ImageManager_Droid - SetChatImageBackground ERROR");
			}
		}


		public void SaveImage(string filename, byte[] imageData) {
			try {
				var pictures = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath;

				// For example, prefix "img" gives "img" followed by the 17-digit timestamp and
				// ".jpg". The bytes are written as given, without re-encoding.
				string fileName = string.Format("{0}{1}", $"{filename}{DateTime.Now.ToString("yyyyMMddHHmmssfff")}", ".jpg");

				var filePath = System.IO.Path.Combine(pictures, fileName);

				File.WriteAllBytes(filePath, imageData);


				Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
				mediaScanIntent.SetData(Uri.FromFile(new Java.IO.File(filePath)));
				// The media scanner broadcast makes the new file appear in gallery apps.
				CrossCurrentActivity.Current.Activity.ApplicationContext.SendBroadcast(mediaScanIntent);


				DeviceControlManager.Instance.ShowToast(AppResources.ImageSaveSuccess, 2);
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - SaveImage ERROR: {e.Message}");
			}
		}

		public string SaveUrlImage(string url, bool saveToSharedStorage = false) {
			string filePath = "";

			try {
				// Only a URL ending in .gif keeps that extension; everything else is named .jpg,
				// and the downloaded bytes are written unchanged.
				if (url.ToLower().EndsWith(".gif")) {
					filePath = GenerateLocalStorageFilePath(".gif");
				} else {
					filePath = GenerateLocalStorageFilePath();
				}

				if (!string.IsNullOrWhiteSpace(filePath)) {
					byte[] imageData = DownloadImageToImageBytes(url);

					// A failed download returns an empty string and writes no file.
					if (imageData.Length == 0) {
						return "";
					}

					File.WriteAllBytes(filePath, imageData);
				}
			} catch (Exception e) {
				filePath = "";
				LogManager.Instance.Log("ImageManager_Droid - SaveUrlImage ERROR");
			}

			return filePath;
		}

		public void DeleteLocalFile(string filePath) {
			try {
				File.Delete(filePath);
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - DeleteImageFile ERROR: {e.Message}");
			}
		}


		public string SaveBase64ImageToLocalStorage(string base64ImageString) {
			string filePath = "";

			try {
				filePath = GenerateLocalStorageFilePath();

				if (!string.IsNullOrWhiteSpace(filePath)) {
					// Invalid Base64 throws FormatException, which is caught below and returns an
					// empty path.
					byte[] imageData = Convert.FromBase64String(base64ImageString);

					File.WriteAllBytes(filePath, imageData);
				}
			} catch (Exception e) {
				filePath = "";
				LogManager.Instance.Log($"ImageManager_Droid - SaveBase64ImageToLocalStorage ERROR: {e.Message}");
			}

			return filePath;
		}


		public Tuple<int, int> GetImageDimensionsPx(string fileName) {
			int imageWidthPx = 0;
			int imageHeightPx = 0;

			try {
				BitmapFactory.Options options = new BitmapFactory.Options {
					InJustDecodeBounds = true
				};

				// No bitmap is returned; only the size fields are filled. For a file that cannot
				// be decoded, Android sets them to -1.
				BitmapFactory.DecodeFile(fileName, options);

				imageWidthPx = options.OutWidth;
				imageHeightPx = options.OutHeight;
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - GetImageDimensionsPx ERROR: {e.Message}");
			}

			return new Tuple<int, int>(imageWidthPx, imageHeightPx);
		}


		public void OpenImage_UWP(ChatImage chatImage) {
		}


		public string GetRoomBackgroundFilePath(string originalImageFilePath, string roomBackgroundFileName) {
			string destFilePath = System.IO.Path.Combine(LOCAL_STORAGE, roomBackgroundFileName);

			try {
				// File.Copy without overwrite throws when the destination exists, so an existing
				// background with that name yields an empty string.
				File.Copy(originalImageFilePath, destFilePath);
				return destFilePath;
			} catch (Exception e) {
				LogManager.Instance.Log($"ImageManager_Droid - GetRoomBackgroundFilePath ERROR: {e.Message}");
			}

			return string.Empty;
		}

		public string SaveBase64StringAsJPEG(string base64ImageString, int maxSize, int compressionQuality) {
			string filePath = "";

			try {
				filePath = GenerateLocalStorageFilePath();

				if (!string.IsNullOrWhiteSpace(filePath)) {
					byte[] imageData = Convert.FromBase64String(base64ImageString);

					// The decoded bytes are written unchanged, with no resizing or recompression.
					File.WriteAllBytes(filePath, imageData);
				}
			} catch (Exception e) {
				filePath = "";
				LogManager.Instance.Log($"ImageManager_Droid - SaveBase64StringAsJPEG ERROR: {e.Message}");
			}

			return filePath;
		}

		public string ImageFilePathToBase64String2(string filePath, int compressionQuality) {
			return string.Empty;
		}

		public string CompressBase64Image(string base64ImageString, int compressionQuality) {
			return string.Empty;
		}
	}
}

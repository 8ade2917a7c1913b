/*
 * Static helpers used across the app for colour shading, random and derived file names, phone
 * number prefixing and display formatting, language selection, time and distance checks, zip
 * packing and unpacking, and proportional image sizing. None of the methods depends on another
 * method's state except through the shared Random used for shuffling and the private path check
 * that guards zip extraction. Most public methods catch their own exceptions, log through
 * LogManager, and return a fallback value (the input, an empty string or a default code) rather
 * than throwing. Language and avatar handling branch on Device.RuntimePlatform and call platform
 * services through DependencyService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using FFImageLoading;
using FFImageLoading.Work;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Elronia.Models;
using Elronia.Managers;
using Elronia.Resx;
using Elronia.Interfaces;

namespace Elronia
{
    public class Utils
    {
        public const int MAX_PHOTO_SELECTION = 50;

        /// <summary>
        /// One shared generator for ShuffleList, so repeated shuffles in quick succession come from
        /// a single seeded sequence.
        /// </summary>
        private static System.Random rng = new System.Random();

        /// <summary>
        /// Color components are doubles in the 0 to 1 range. Each channel, alpha included, is
        /// raised by threshold and capped at 1. For example, R = 0.8 with threshold 0.3 gives 1.1,
        /// which is not below 1, so R becomes 1.
        /// </summary>
        public static Color GetLighterColor(Color baseColor, double threshold)
        {
            // Only the upper bound of threshold is clamped; a negative threshold passes through
            // unchanged.
            if (threshold > 1)
            {
                threshold = 1;
            }

            return new Color(baseColor.R + threshold < 1 ? baseColor.R + threshold : 1,
                             baseColor.G + threshold < 1 ? baseColor.G + threshold : 1,
                             baseColor.B + threshold < 1 ? baseColor.B + threshold : 1,
                             baseColor.A + threshold < 1 ? baseColor.A + threshold : 1);
        }

        public static string GenerateChatMessageID()
        {
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The GUID's hyphens are removed, leaving 32 hex characters. "jpg" and ".jpg" both yield a
        /// name ending in ".jpg", and a null or blank extension yields the bare 32 characters.
        /// </summary>
        public static string GenerateRandomFileName(string extension = "")
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                extension = string.Empty;
            }
            else if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }
            return System.Guid.NewGuid().ToString().Replace("-", "") + extension;
        }

        /// <summary>
        /// Mirror of GetLighterColor: each channel, alpha included, is lowered by threshold and
        /// floored at 0. For example, G = 0.2 with threshold 0.5 gives -0.3, so G becomes 0.
        /// </summary>
        public static Color GetDarkerColor(Color baseColor, double threshold)
        {
            if (threshold > 1)
            {
                threshold = 1;
            }

            return new Color(baseColor.R - threshold > 0 ? baseColor.R - threshold : 0,
                             baseColor.G - threshold > 0 ? baseColor.G - threshold : 0,
                             baseColor.B - threshold > 0 ? baseColor.B - threshold : 0,
                             baseColor.A - threshold > 0 ? baseColor.A - threshold : 0);
        }

        public static string GetChatRoomBackgroundImageFileName(string roomJid)
        {
            try
            {
                return roomJid.Split('@')[0] + "-bg.jpg";
            }
            catch (Exception) { }
            return TimeStampManager.Instance.GetCurrentTimeStamp() + "-bg.jpg";
        }

        /// <summary>
        /// A locally stored avatar file is preferred. Without one, UWP desktop shows nothing, and
        /// other platforms fall back to the avatar URL after passing it through the chat URL
        /// manager. Any failure is logged and shown to the user as a short error toast.
        /// </summary>
        public static void HandleViewAvatar(ElroniaContact contact)
        {
            try
            {
                string imageFilePath = contact.AvatarFilePath;
                if (string.IsNullOrWhiteSpace(imageFilePath))
                {
                    // On UWP desktop, only a local avatar file is opened; a URL-only avatar
                    // returns here before any viewer is reached.
                    if (Device.RuntimePlatform == Device.UWP && Device.Idiom == TargetIdiom.Desktop)
                    {
                        return;
                    }
                    imageFilePath = contact.AvatarUrl;
                    if (string.IsNullOrWhiteSpace(imageFilePath))
                    {
                        return;
                    }
                    imageFilePath = ChatUrlManager.Instance.TryAddElroNiaDomainToImageUrl(imageFilePath);
                }

                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                    case Device.iOS:
                        DependencyService.Get<ISpecificPlatformFunctions>().OpenImageGallery(null, -1, imageFilePath);
                        break;

                    case Device.UWP:
                        if (Device.Idiom == TargetIdiom.Desktop)
                        {
                            // The UWP desktop viewer takes a ChatImage. The same path fills both
                            // the full and small image fields, and the contact's raw AvatarUrl
                            // fills both URL fields.
                            ChatImage chatImage = new ChatImage();
                            chatImage.ImageFilePath = imageFilePath;
                            chatImage.ImageUrl = contact.AvatarUrl;
                            chatImage.SmallImageFilePath = imageFilePath;
                            chatImage.SmallImageUrl = contact.AvatarUrl;
                            DependencyService.Get<IImageManager>().OpenImage_UWP(chatImage);
                        }
                        else
                        {
                            DependencyService.Get<ISpecificPlatformFunctions>().OpenImageGallery(null, -1, imageFilePath);
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("Utils - HandleViewAvatar ERROR: " + e.Message);
                DeviceControlManager.Instance.ShowToast(AppResources.Error, 2);
            }
        }

        /// <summary>
        /// Prefixes a contact number with the user's country code unless the number already starts
        /// with that code, "86" or "852". When the user has no stored code, one is inferred from
        /// the start of the account JID: "86", then "852", then "1". With code "1", "4155550123"
        /// becomes "14155550123".
        /// </summary>
        public static string TryToAddCountryCode(string contactNumber)
        {
            try
            {
                string countyCode = App.User.CountryCode;
                string accountNumber = App.User.JidUser;
                if (string.IsNullOrWhiteSpace(countyCode))
                {
                    // "86" is tested before "852", but "852..." does not start with "86", so the
                    // two cases do not overlap.
                    if (accountNumber.Substring(0, 2).Equals("86"))
                    {
                        countyCode = "86";
                    }
                    else if (accountNumber.Substring(0, 3).Equals("852"))
                    {
                        countyCode = "852";
                    }
                    else if (accountNumber.Substring(0, 1).Equals("1"))
                    {
                        countyCode = "1";
                    }
                }
                // Substring(0, n) throws for a number shorter than n characters (3 for the "852"
                // test). The catch then logs the error and the number is returned unprefixed.
                if (!string.IsNullOrWhiteSpace(countyCode)
                    && !contactNumber.Substring(0, countyCode.Length).Equals(countyCode)
                    && !contactNumber.Substring(0, 2).Equals("86")
                    && !contactNumber.Substring(0, 3).Equals("852")
                   )
                {
                    contactNumber = countyCode + contactNumber;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("Utils - TryToAddCountryCode ERROR: " + e.Message);
            }
            return contactNumber;
        }

        /// <summary>
        /// On Android, once a culture has been set, this only shows a restart notice in the chosen
        /// language, when shouldShowToast is set, and returns without changing the culture.
        /// Otherwise an unsupported language is cleared so the device locale is used. The resolved
        /// culture is then applied to the app, the resource strings and the platform locale.
        /// </summary>
        public static void SetCurrentLanguage(string language = null, bool shouldShowToast = false)
        {
            string message;
            // special handling for android
            if (Device.RuntimePlatform == Device.Android && App.CultureInformation != null)
            {
                // check if a specific language is given
                if (string.IsNullOrWhiteSpace(language))
                {
                    // use current locale if no language was given
                    language = DependencyService.Get<ILocalize>().GetCurrentCultureInfo().Name;
                }

                // With no language given, the device culture name picks the notice. Any code other
                // than the three Chinese codes falls through to the English text.
                if (language == Strings.Instance.SimplifiedChineseLangCode) message = "更改将在下次开启齐聊的时候生效。";
                else if (language == Strings.Instance.TraditionalChineseLangCode) message = "更改將在下次開啟齊聊的時候生效。";
                else if (language == Strings.Instance.CantoneseLangCode) message = "更改會喺下次開啟乜都傾嘅時候生效。";
                else message = "Changes will occur the next time you launch ElroNia.";

                if (shouldShowToast)
                {
                    DeviceControlManager.Instance.ShowToast(message, 5);
                }
                return;
            }

            // check if the language to switch to is a supported Chinese or English language
            if (!string.IsNullOrWhiteSpace(language) 
                && language != Strings.Instance.SimplifiedChineseLangCode 
                && language != Strings.Instance.TraditionalChineseLangCode 
                && language != Strings.Instance.CantoneseLangCode
                && language != Strings.Instance.EnglishLangCode
                && !language.ToLower().StartsWith("en")
               )
            {
                // ... otherwise fall back to the current locale
                language = string.Empty;
            }

            // resolve for specific platform
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                case Device.iOS:

                    CultureInfo cultureInfo;
                    // use the current locale if no language was given
                    if (string.IsNullOrWhiteSpace(language))
                    {
                        cultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                    }
                    else
                    {
                        // otherwise use the given language
                        try
                        {
                            // A name the CultureInfo constructor rejects throws, and the catch
                            // then uses the device culture instead.
                            cultureInfo = new CultureInfo(language);
                        }
                        catch
                        {
                            cultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                        }
                    }

                    App.CultureInformation = cultureInfo;
                    AppResources.Culture = cultureInfo;
                    DependencyService.Get<ILocalize>().SetLocale(cultureInfo);
                    break;

                case Device.UWP:
                    // On UWP the language argument is ignored, and the process's current culture
                    // is recorded as is.
                    App.CultureInformation = CultureInfo.CurrentCulture;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the stored culture to a two-letter code, comparing the configured codes and the
        /// script-tag forms ("zh-Hans", "zh-Hant", "zh-HK"). Any other culture gives "EN". If
        /// App.CultureInformation is null, reading Name throws and the catch returns "CN".
        /// </summary>
        public static string GetCurrentLanguageSimple()
        {
            // check if null
            try
            {
                string language = App.CultureInformation.Name;
                if (language == Strings.Instance.SimplifiedChineseLangCode || language == "zh-Hans")
                {
                    return "CN";
                }
                else if (language == Strings.Instance.TraditionalChineseLangCode || language == "zh-Hant")
                {
                    return "TW";
                }
                else if (language == Strings.Instance.CantoneseLangCode || language == "zh-HK")
                {
                    return "HK";
                }
                else
                {
                    return "EN";
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("Utils - GetCurrentLanguageSimple ERROR: " + e.Message);
                return "CN";
            }
        }

        /// <summary>
        /// Formats by leading country code with fixed-width digit groups, and digits past the
        /// expected length are dropped. Examples: "85212345678" gives "+852 1234 5678",
        /// "8613812345678" gives "+86 138 1234 5678", "886912345678" gives "+886-9-1234-5678" and
        /// "14155550123" gives "+1 (415) 555-0123".
        /// </summary>
        public static string BeautifyPhoneNumber(string phoneNumber)
        {
            StringBuilder beautifiedPhoneNumberStringBuilder = new StringBuilder();
            try
            {
                if (phoneNumber.StartsWith("852"))
                {
                    beautifiedPhoneNumberStringBuilder.Append("+")
                                             .Append(phoneNumber.Substring(0, 3))
                                             .Append(" ")
                                             .Append(phoneNumber.Substring(3, 4))
                                             .Append(" ")
                                             .Append(phoneNumber.Substring(7, 4));
                }
                else if (phoneNumber.StartsWith("86"))
                {
                    beautifiedPhoneNumberStringBuilder.Append("+")
                                             .Append(phoneNumber.Substring(0, 2))
                                             .Append(" ")
                                             .Append(phoneNumber.Substring(2, 3))
                                             .Append(" ")
                                             .Append(phoneNumber.Substring(5, 4))
                                             .Append(" ")
                                             .Append(phoneNumber.Substring(9, 4));
                }
                else if (phoneNumber.StartsWith("886"))
                {
                    beautifiedPhoneNumberStringBuilder.Append("+")
                                             .Append(phoneNumber.Substring(0, 3))
                                             .Append("-")
                                             .Append(phoneNumber.Substring(3, 1))
                                             .Append("-")
                                             .Append(phoneNumber.Substring(4, 4))
                                             .Append("-")
                                             .Append(phoneNumber.Substring(8, 4));
                }
                else if (phoneNumber.StartsWith("1"))
                {
                    beautifiedPhoneNumberStringBuilder.Append("+1")
                                             .Append(" (")
                                             .Append(phoneNumber.Substring(1, 3))
                                             .Append(") ")
                                             .Append(phoneNumber.Substring(4, 3))
                                             .Append("-")
                                             .Append(phoneNumber.Substring(7, 4));
                }
                else
                {
                    beautifiedPhoneNumberStringBuilder.Append(phoneNumber);
                }
            }
            catch (Exception)
            {
                // A number too short for its pattern makes Substring throw, and the raw input is
                // returned instead. A null input throws at StartsWith, and appending null adds
                // nothing, so the result is an empty string.
                beautifiedPhoneNumberStringBuilder.Clear().Append(phoneNumber);
            }
            return beautifiedPhoneNumberStringBuilder.ToString();
        }

        public static bool HasAlottedTimePassed(long timeStamp, double seconds)
        {
            // The difference is divided by 1000, so the timestamps are treated as milliseconds and
            // compared against a threshold in seconds. For example, 5500 ms elapsed against 5
            // seconds is true.
            return (TimeStampManager.Instance.CurrentTimeStamp - timeStamp) / 1000 >= seconds;
        }

        /// <summary>
        /// Fisher–Yates shuffle done in place: each position from the end down swaps with a random
        /// index at or below it. The same list instance is returned. A null list makes Count throw,
        /// the exception is swallowed, and null is returned.
        /// </summary>
        public static List<T> ShuffleList<T>(List<T> list)
        {
            try
            {
                int n = list.Count;
                while (n > 1)
                {
                    n--;
                    int k = rng.Next(n + 1);
                    T value = list[k];
                    list[k] = list[n];
                    list[n] = value;
                }
            }
            catch (Exception) { }

            return list;
        }

        /// <summary>
        /// A flat approximation: coordinates are rounded to 5 decimal places, the straight-line
        /// distance is taken in degree space, and the result is scaled by 111000. For example, (0,
        /// 0) to (0.003, 0.004) gives sqrt(0.000025) = 0.005, which times 111000 is 555.
        /// </summary>
        public static double DistanceBetweenPoints(double lat1, double lon1, double lat2, double lon2)
        {
            int multiplier = 111000;
            int significantFigures = 5;
            lat1 = System.Math.Round(lat1, significantFigures);
            lon1 = System.Math.Round(lon1, significantFigures);
            lat2 = System.Math.Round(lat2, significantFigures);
            lon2 = System.Math.Round(lon2, significantFigures);

            double latDelta = lat2 - lat1;
            double lonDelta = lon2 - lon1;

            double distance = System.Math.Sqrt(latDelta * latDelta + lonDelta * lonDelta);

            return multiplier * System.Math.Round(distance, significantFigures);
        }

        public static string GetFileInformation(string fileName, long fileSizeBytes)
        {
            try
            {
                // Names longer than 20 characters keep their first 12 and last 5 characters around
                // "...", for 20 in total. For example, "quarterly_report_summary.pdf" becomes
                // "quarterly_re...y.pdf", which keeps the extension visible.
                string resultFileName = fileName.Length <= 20 ? fileName
                                                              : fileName.Substring(0, 12) + "..." + fileName.Substring(fileName.Length - 5, 5);

                // Sizes above 1048576 bytes are shown in MB to two decimals, and anything else in
                // whole KB. So 1572864 gives "1.5 MB", exactly 1048576 gives "1024 KB", and 1500
                // gives "1 KB". The number is formatted with the current culture.
                string resultFileSizeBytes = fileSizeBytes > 1048576 ? string.Format("{0} MB", System.Math.Round((double)(fileSizeBytes / 1048576.0), 2))
                                                                     : string.Format("{0} KB", System.Math.Round((double)(fileSizeBytes / 1024.0)));

                return string.Format("{0}\n{1}", resultFileName, resultFileSizeBytes);
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("Utils - GetFileInformation ERROR: " + e.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Copies the file into a timestamp-named folder next to it and zips that folder's
        /// contents. With includeBaseDirectory set to false, the archive holds the single file at
        /// its root. The temporary folder is then removed. On any error the original path is
        /// returned, so callers can detect failure by comparing the result with the input.
        /// </summary>
        public static string CompressFileToZip(string filePath)
        {
            try
            {
                string zipFileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
                string directoryName = Path.GetDirectoryName(filePath);
                string tempFolder = Path.Combine(directoryName, TimeStampManager.Instance.GetCurrentTimeStamp());

                Directory.CreateDirectory(tempFolder);
                File.Copy(filePath, Path.Combine(tempFolder, Path.GetFileName(filePath)));
                
                string zipFilePath = Path.Combine(directoryName, zipFileNameWithoutExtension + ".zip");
                int counter = 1;
                // Picks the first unused name: "report.zip", then "report (1).zip", "report
                // (2).zip" and so on, so an existing archive is never overwritten.
                while (File.Exists(zipFilePath))
                {
                    zipFilePath = Path.Combine(directoryName, zipFileNameWithoutExtension + " (" + counter++ + ").zip");
                }

                ZipFile.CreateFromDirectory(tempFolder, zipFilePath, CompressionLevel.Optimal, false);
                Directory.Delete(tempFolder, true);

                return zipFilePath;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("Utils - CompressFileToZip ERROR: " + e.ToString());
            }
            return filePath;
        }

        /// <summary>
        /// Only the first archive entry is written, because of the break after the copy. Its path
        /// is returned, with "(n)" inserted before the extension if a file of that name already
        /// exists. The zip is deleted only after a successful extraction. An empty archive returns
        /// an empty string. On any error the zip path is returned and the zip is kept.
        /// </summary>
        public static string UncompressZipFile(string zipFilePath, bool deleteOriginalZip)
        {
            try
            {
                string directoryName = Path.GetDirectoryName(zipFilePath);
                string resultPath = string.Empty;

                using (ZipArchive zipArchive = ZipFile.OpenRead(zipFilePath))
                {
                    foreach (ZipArchiveEntry entry in zipArchive.Entries)
                    {
                        string extension = Path.GetExtension(entry.FullName);
                        string unzippedFileNameWithoutExtension = Path.GetFileNameWithoutExtension(entry.FullName);

                        resultPath = Path.Combine(directoryName, entry.FullName);

                        int counter = 1;
                        while (File.Exists(resultPath))
                        {
                            resultPath = Path.Combine(directoryName, unzippedFileNameWithoutExtension + "(" + counter++ + ")" + extension);
                        }

                        // The check runs on the final, possibly renamed, path before any file is
                        // created, so an entry name with ".." segments or a rooted path cannot be
                        // written outside the zip's folder.
                        if (!IsPathInsideDirectory(resultPath, directoryName))
                        {
                            throw new IOException("Zip entry path is outside of the target directory: " + entry.FullName);
                        }

                        using (Stream stream = entry.Open())
                        using (FileStream fileStream = new FileStream(resultPath, FileMode.Create))
                        {
                            stream.CopyTo(fileStream);
                            // Leaving the using blocks through break still disposes both streams
                            // before the archive itself is closed.
                            break;
                        }
                    }
                }

                if (deleteOriginalZip)
                {
                    File.Delete(zipFilePath);
                }

                return resultPath;
            }
            catch (Exception e)
            {
                LogManager.Instance.Log("Utils - UncompressZipFile ERROR: " + e.ToString());
            }
            return zipFilePath;
        }

        /// <summary>
        /// Both paths are made absolute with GetFullPath, which resolves "." and ".." segments. A
        /// trailing separator is added to the folder so that "/data/app" does not match
        /// "/data/apple/x". The comparison is ordinal and so case-sensitive.
        /// </summary>
        private static bool IsPathInsideDirectory(string path, string directory)
        {
            string fullDirectory = Path.GetFullPath(Path.Combine(directory ?? string.Empty, "."));
            if (!fullDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullDirectory += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(fullDirectory, StringComparison.Ordinal);
        }

        /// <summary>
        /// The shorter side is set to desiredSize, and the longer side is scaled by the aspect
        /// ratio and truncated toward zero. For example, 400x300 with desiredSize 100 gives
        /// 133x100. A square image goes to the else branch and comes out desiredSize by
        /// desiredSize.
        /// </summary>
        public static ImageDimension ResizeProportionatelyMin(double width, double height, double desiredSize)
        {
            double resultWidth;
            double resultHeight;

            if (width < height)
            {
                resultWidth = desiredSize;
                resultHeight = (int)(desiredSize * (height / width));
            }
            else
            {
                resultWidth = (int)(desiredSize * (width / height));
                resultHeight = desiredSize;
            }

            return new ImageDimension { Width = resultWidth, Height = resultHeight };
        }

        /// <summary>
        /// The longer side is set to desiredSize, and the shorter side is scaled and truncated, so
        /// the result fits inside a desiredSize square. For example, 400x300 with desiredSize 100
        /// gives 100x75, and 300x400 gives 75x100.
        /// </summary>
        public static ImageDimension ResizeProportionatelyMax(double width, double height, double desiredSize)
        {
            double resultWidth;
            double resultHeight;

            if (width > height)
            {
                resultWidth = desiredSize;
                resultHeight = (int)(desiredSize * (height / width));
            }
            else
            {
                resultWidth = (int)(desiredSize * (width / height));
                resultHeight = desiredSize;
            }

            return new ImageDimension { Width = resultWidth, Height = resultHeight };
        }

    }
}

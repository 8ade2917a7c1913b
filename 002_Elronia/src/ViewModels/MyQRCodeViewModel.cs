using System;
using System.IO;
using System.Linq;
using Elronia.Interfaces;
using Elronia.Managers;
using Elronia.Models.Json;
using Elronia.Resx;
using Newtonsoft.Json;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace Elronia.ViewModels
{
    /// <summary>
    /// The user's own QR code: a MyQRCodeData JSON with the phone number and names. Another phone
    /// that scans it adds the user as a contact (DeviceControlManager.ScanQRCode).
    /// </summary>
    public class MyQRCodeViewModel : BaseViewModel
    {
        /// <summary>Side of the saved picture of the code, in pixels (as the page draws it).</summary>
        const int QR_CODE_SIZE = 300;

        public string Title { get { return AppResources.MyQRCode; } }

        public string ScanMyQRCode { get { return AppResources.ScanQRCode; } }

        public string QRCodeJsonData { get; private set; }

        public MyQRCodeViewModel()
        {
            QRCodeJsonData = JsonConvert.SerializeObject(new MyQRCodeData
            {
                phonenum = App.User.JidUser,
                displayname = App.User.DisplayName,
                phoneticname = string.Empty,
                aliasname = string.Empty
            });
        }

        /// <summary>
        /// Whether a scanned text is a code of this kind: JSON with a phone number of digits.
        /// </summary>
        public static bool IsMyQRCodeJsonData(string data, out MyQRCodeData myQRCodeData)
        {
            myQRCodeData = null;
            try
            {
                if (string.IsNullOrWhiteSpace(data) || !data.TrimStart().StartsWith("{"))
                {
                    return false;
                }

                MyQRCodeData parsed = JsonConvert.DeserializeObject<MyQRCodeData>(data);
                if (parsed == null || string.IsNullOrWhiteSpace(parsed.phonenum) || !parsed.phonenum.All(char.IsDigit))
                {
                    return false;
                }

                myQRCodeData = parsed;
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MyQRCodeViewModel - IsMyQRCodeJsonData: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Saves the code as a picture to the phone's gallery.
        /// </summary>
        public void SaveQRCodeImage()
        {
            try
            {
                BitMatrix matrix = new MultiFormatWriter().encode(QRCodeJsonData, BarcodeFormat.QR_CODE, QR_CODE_SIZE, QR_CODE_SIZE);
                IImageManager imageManager = DependencyService.Get<IImageManager>();
                // The gallery keeps pictures as JPEG: the bitmap is re-encoded at its own size.
                byte[] jpeg = imageManager.ResizeImage(ToBitmapFile(matrix), QR_CODE_SIZE, QR_CODE_SIZE);
                if (jpeg == null || jpeg.Length == 0)
                {
                    DeviceControlManager.Instance.ShowToast(AppResources.SaveImageError, 2);
                    return;
                }
                // Tells the user when it is saved.
                imageManager.SaveImage("QR_", jpeg);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("MyQRCodeViewModel - SaveQRCodeImage ERROR: " + ex.Message);
                DeviceControlManager.Instance.ShowToast(AppResources.SaveImageError, 2);
            }
        }

        /// <summary>
        /// A black on white 24-bit BMP file of the code.
        /// </summary>
        static byte[] ToBitmapFile(BitMatrix matrix)
        {
            int width = matrix.Width, height = matrix.Height;
            int rowSize = (width * 3 + 3) / 4 * 4;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(54 + rowSize * height);
                writer.Write(0);
                writer.Write(54);
                writer.Write(40);
                writer.Write(width);
                writer.Write(height);
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);
                writer.Write(rowSize * height);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0);
                writer.Write(0);
                // Rows go bottom to top.
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        byte value = matrix[x, y] ? (byte)0 : (byte)255;
                        writer.Write(value);
                        writer.Write(value);
                        writer.Write(value);
                    }
                    for (int p = width * 3; p < rowSize; p++)
                    {
                        writer.Write((byte)0);
                    }
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}

// Stands in for ZXing.Net.Mobile and ZXing.Net.Mobile.Forms: the barcode image view encodes its value with the served
// ZXing.Net into a PNG image; the scanner page has no camera here, so while it scans it asks the host (through
// Elronia.Stubs.PhoneHost, a "scan" request) for the text of the code in front of it, and raises OnScanResult with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Elronia.Stubs;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
        public bool? TryHarder { get; set; }
        public bool? TryInverted { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        readonly MobileBarcodeScanningOptions _options;
        bool _isScanning;
        bool _isAnalyzing = true;
        PhoneHost.Request _scan;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            _options = options ?? new MobileBarcodeScanningOptions();
            // Without a camera view, the overlay is the whole page here, and a null overlay leaves
            // the page empty. ZXing.Net.Mobile lays the overlay over its camera preview instead.
            Content = customOverlay;
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                if (_isScanning == value)
                    return;
                _isScanning = value;
                if (value)
                    Scan();
                else
                    _scan?.Cancel();
            }
        }

        public void PauseAnalysis() => _isAnalyzing = false;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        // Asks for one code after another while the page scans; a code read while analysis is paused is dropped.
        async void Scan()
        {
            while (_isScanning)
            {
                _scan = PhoneHost.Ask("scan", Title, null);
                var code = await _scan;
                if (code == null)
                    return;
                if (_isAnalyzing)
                    OnScanResult?.Invoke(new Result(code, null, null, _options.PossibleFormats.FirstOrDefault()));
            }
        }
    }

    public class ZXingBarcodeImageView : Image
    {
        BarcodeFormat _barcodeFormat;
        string _barcodeValue;

        public BarcodeFormat BarcodeFormat
        {
            get => _barcodeFormat;
            set
            {
                _barcodeFormat = value;
                Encode();
            }
        }

        public EncodingOptions BarcodeOptions { get; set; } = new EncodingOptions();

        public string BarcodeValue
        {
            get => _barcodeValue;
            set
            {
                _barcodeValue = value;
                Encode();
            }
        }

        void Encode()
        {
            if (string.IsNullOrEmpty(_barcodeValue))
            {
                Source = null;
                return;
            }
            var matrix = new MultiFormatWriter().encode(_barcodeValue, _barcodeFormat, BarcodeOptions.Width, BarcodeOptions.Height, BarcodeOptions.Hints);
            var png = Png(matrix);
            Source = ImageSource.FromStream(() => new MemoryStream(png));
        }

        // An 8-bit greyscale PNG of the matrix: black where a module is set, white elsewhere.
        static byte[] Png(BitMatrix matrix)
        {
            var rows = new MemoryStream();
            using (var zlib = new ZLibStream(rows, CompressionLevel.Optimal, true))
            {
                var row = new byte[matrix.Width + 1];
                for (int y = 0; y < matrix.Height; y++)
                {
                    for (int x = 0; x < matrix.Width; x++)
                        row[x + 1] = matrix[x, y] ? (byte)0 : (byte)255;
                    zlib.Write(row, 0, row.Length);
                }
            }
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)matrix.Width);
            WriteBigEndian(header, 4, (uint)matrix.Height);
            header[8] = 8;
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", rows.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
                chunk[4 + i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, chunk, 8, data.Length);
            WriteBigEndian(chunk, 8 + data.Length, Crc32(chunk, 4, data.Length + 4));
            png.Write(chunk, 0, chunk.Length);
        }

        static uint Crc32(byte[] bytes, int start, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= bytes[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        static void WriteBigEndian(byte[] bytes, int at, uint value)
        {
            bytes[at] = (byte)(value >> 24);
            bytes[at + 1] = (byte)(value >> 16);
            bytes[at + 2] = (byte)(value >> 8);
            bytes[at + 3] = (byte)value;
        }
    }
}

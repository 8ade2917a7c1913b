/*
 * Wraps an untyped barcode result; ToString forwards to it, so it throws if the result is null.
 */
namespace Elronia.Models.Json
{
    public class UWPLoginQRCode_Result
    {
        public object GetUWPLoginBarcodeResult { get; set; }

        public override string ToString()
        {
            return GetUWPLoginBarcodeResult.ToString();
        }
    }
}

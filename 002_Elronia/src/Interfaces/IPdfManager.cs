/*
 * Declares platform PDF services for reading, saving and locating files; ChatPdf resolves it
 * through DependencyService to fetch PDFs by URL.
 */
namespace Elronia.Interfaces
{
    public interface IPdfManager
    {
        bool GetBase64StringsFromPdfFilepath(string filePath, out string pdfBase64);
        byte[] FilePathToBytes(string filePath);
        void SavePdf(string filename, byte[] pdfData);
        string SaveBase64PdfToLocalStorage(string base64PdfString);
        string GetFullPdfPath(string fileName);
        string SaveUrlPdf(string url);
    }
}

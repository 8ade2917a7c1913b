namespace Elronia.Models
{
    /// <summary>
    /// File type codes sent with an upload to the app's HTTP API; images are 0.
    /// </summary>
    public enum AppFileTypes
    {
        Image = 0,
        PDF,
        Video,
        Audio,
        PPT,
        Zip,
        Rar,
        Xls,
        Xlsx,
        Doc,
        Docx,
        Txt,
    }
}

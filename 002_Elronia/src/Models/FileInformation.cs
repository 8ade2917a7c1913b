using System;
using System.IO;

namespace Elronia.Models
{
    /// <summary>
    /// A file picked to send: its name, type, size and (for documents) its content as base64.
    /// </summary>
    public class FileInformation
    {
        public string FileName { get; set; }

        /// <summary>
        /// The extension of FileName, with its dot (".pdf").
        /// </summary>
        public string FileExtension
        {
            get { return Path.GetExtension(FileName ?? string.Empty); }
        }

        public ChatFileType Type { get; set; }

        public long FileSizeInBytes { get; set; }

        private string _base64;
        /// <summary>
        /// Setting the content also sets FileSizeInBytes to the size of the decoded bytes.
        /// </summary>
        public string Base64
        {
            get { return _base64; }
            set
            {
                _base64 = value;
                if (!string.IsNullOrEmpty(value))
                {
                    int padding = value.EndsWith("==") ? 2 : (value.EndsWith("=") ? 1 : 0);
                    FileSizeInBytes = (long)value.Length / 4 * 3 - padding;
                }
            }
        }
    }
}

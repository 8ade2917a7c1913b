/*
 * Holds one email attachment as a SQLite row whose content sits in Base64String and which carries
 * an int BelongToEmail link. The stored fields and the [Ignore]-marked display fields (icon,
 * formatted size, view-and-download text, AidedId) share one pattern: each setter stores the value
 * and then calls OnPropertyChanged with the property's name. The ignored fields are never written
 * to or read from the table, so an object read back from it holds only their initial values until
 * code sets them again.
 */
using System;
using SQLite;

namespace Elronia.Models.EmailModels
{
    public class EmailAttachments : BaseModel
    {
        [AutoIncrement, PrimaryKey]
        public int id { get; set; }

        public int BelongToEmail { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null, so reading it before any set gives a
        /// zero-length string.
        /// </summary>
        private string base64string = "";
        public string Base64String
        {
            get
            {
                return base64string;
            }

            set
            {
                base64string = value;
                OnPropertyChanged(nameof(Base64String));
            }
        }

        private string type;
        public string Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// An int, so a size above int.MaxValue cannot be held here. FileSize below is a separate
        /// text value that this class never computes from Size.
        /// </summary>
        private int size;
        public int Size
        {
            get
            {
                return size;
            }

            set
            {
                size = value;
                OnPropertyChanged(nameof(Size));
            }
        }

        private string fileName;
        public string FileName
        {
            get
            {
                return fileName;
            }

            set
            {
                fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        private string filePath;
        public string FilePath
        {
            get
            {
                return filePath;
            }

            set
            {
                filePath = value;
                OnPropertyChanged(nameof(FilePath));
            }
        }

        /// <summary>
        /// Kept as text, not DateTime, so any parsing or formatting is left to the code that reads
        /// or sets it.
        /// </summary>
        private string modificationDate;
        public string ModificationDate
        {
            get
            {
                return modificationDate;
            }

            set
            {
                modificationDate = value;
                OnPropertyChanged(nameof(ModificationDate));
            }
        }

        private string contentId;
        public string ContentId
        {
            get
            {
                return contentId;
            }

            set
            {
                contentId = value;
                OnPropertyChanged(nameof(ContentId));
            }
        }

        /// <summary>
        /// [Ignore] keeps this out of the table mapping. It starts empty rather than null, so
        /// bindings read a zero-length string until it is set.
        /// </summary>
        private string attachmentIcon = string.Empty;
        [Ignore]
        public string AttachmentIcon
        {
            get
            {
                return attachmentIcon;
            }

            set
            {
                attachmentIcon = value;
                OnPropertyChanged(nameof(AttachmentIcon));
            }
        }

        private string fileSize = string.Empty;
        [Ignore]
        public string FileSize
        {
            get => fileSize;
            set
            {
                fileSize = value;
                OnPropertyChanged(nameof(FileSize));
            }
        }

		private string viewAndDownload = string.Empty;

		[Ignore]
		public string ViewAndDownload
		{
			get
			{
				return viewAndDownload;
			}
			set
			{
				viewAndDownload = value;
				OnPropertyChanged(nameof(ViewAndDownload));
			}
		}

        /// <summary>
        /// Defaults to -1 and, because [Ignore] leaves it out of the table, every object read from
        /// the database starts with -1 here.
        /// </summary>
        private int _aidedId = -1;
        [Ignore]
        public int AidedId
        {
            get
            {
                return _aidedId;
            }
            set
            {
                _aidedId = value;
                OnPropertyChanged(nameof(AidedId));
            }
        }
    }
}

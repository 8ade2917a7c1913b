/*
 * Lets the user pick stored email attachments whose files still exist, then hands the chosen ones
 * over through a shared static list. The constructor loads every attachment record from
 * App.ElroniaDB, drops those with no path or a missing file, and wraps each remaining one in a
 * PickFileItemModel with an icon and size text. SelectedFile keeps the pending selection list and
 * the rows' IsSelected flags in step, and enables the Done command once at least one file is
 * chosen. DoneFileClicked publishes that list through EmailViewModel.Attachments and pops the
 * current page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Elronia.Helpers.EmailHelpers;
using Elronia.Interfaces.EmailInterfaces;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Xamarin.Forms;

namespace Elronia.ViewModels.EmailViewModels
{
    using Utils = Elronia.Helpers.EmailHelpers.Utils;
    public class PickDataBaseFileiOSViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing list for FileList; it starts empty so the constructor can Add to it directly.
        /// </summary>
        private List<PickFileItemModel> _fileLists = new List<PickFileItemModel>();
        /// <summary>
        /// Attachments the user has ticked, in selection order; handed over as-is to
        /// EmailViewModel.Attachments when Done runs.
        /// </summary>
        private List<EmailAttachments> _selectedFiles = new List<EmailAttachments>();
        public ICommand DoneFile { private set; get; }
        public List<PickFileItemModel> FileList 
        {
            set 
            {
                _fileLists = value;
                OnPropertyChanged("FileList");
            }
            get
            {
                return _fileLists;
            }
        }
        public PickDataBaseFileiOSViewModel()
        {
            try
            {
                // The command is created before any DoneButton assignment because the DoneButton
                // setter casts DoneFile to Command; its canExecute reads _donebuttonEnable, which
                // starts false, so Done starts disabled.
                DoneFile = new Command(DoneFileClicked, () =>
                {
                    return _donebuttonEnable;
                }
                );
                // Only attachments with a non-empty FilePath that the platform file manager
                // reports as existing become rows; rows are appended to the existing List, which
                // raises no change notification.
                foreach (var item in App.ElroniaDB.GetAllEmailAttachments())
                {
                    if(!string.IsNullOrEmpty(item.FilePath) && DependencyService.Get<IEmailFileManager>().FileExist(item.FilePath))
                    {
                        var fileType = item.Type;
                        var fileImage = Utils.Instance.GetiOSAttachmentFileImage(fileType);
                        var totalFileSize = Utils.Instance.GetFileSize(item.Size);
                        FileList.Add(new PickFileItemModel()
                        {
                            IsSelected = false,
                            FilePicture = fileImage,
                            Attachment = item,
                            FileSize = totalFileSize
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here is logged and swallowed, leaving FileList with whatever rows
                // were added before the failure.
                LogManager.Instance.Log("PickDataBaseFileiOSViewModel constructor error" + ex.ToString());
            }
        }

        /// <summary>
        /// Matches rows by attachment id, so every row sharing that id flips together; Done is
        /// enabled exactly while the selection list is non-empty, e.g. select A and B, then
        /// unselect A, and one entry remains, so Done stays enabled.
        /// </summary>
        public void SelectedFile(EmailAttachments attachment, bool isSelected)
        {
            try
            {
                if (isSelected)
                {
                    _selectedFiles.Add(attachment);
                    foreach (var item in _fileLists)
                    {
                        if (item.Attachment.id == attachment.id)
                            item.IsSelected = true;
                    }
                }
                else
                {
                    _selectedFiles.Remove(attachment);
                    foreach (var item in _fileLists)
                    {
                        if (item.Attachment.id == attachment.id)
                            item.IsSelected = false;
                    }
                }
                if (_selectedFiles.Count > 0)
                    DoneButton = true;
                else
                    DoneButton = false;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PickDataBaseFileiOSViewModel SelectedFile error" + ex.ToString());
            }
        }

        private bool _donebuttonEnable;
        public bool DoneButton
        {
            set
            {
                // Only a real change calls ChangeCanExecute and raises the notification, so
                // assigning the same value again does nothing.
                if (_donebuttonEnable != value)
                {
                    _donebuttonEnable = value;
                    ((Command)DoneFile).ChangeCanExecute();
                    OnPropertyChanged("DoneButton");
                }
            }
            get
            {
                return _donebuttonEnable;
            }
        }
        /// <summary>
        /// async void, so callers cannot await it; both the hand-over and the page pop sit inside
        /// the try, so a navigation failure is logged rather than escaping.
        /// </summary>
        public async void DoneFileClicked() 
        {
            try
            {
                // Assigns the list reference itself and replaces any earlier attachments stored on
                // EmailViewModel.
                EmailViewModel.Attachments = _selectedFiles;
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("PickDataBaseFileiOSViewModel DoneFileClicked error" + ex.ToString());
            }

        }
    }

    /// <summary>
    /// One picker row: the underlying attachment plus display fields, each raising a change
    /// notification so the row redraws when SelectedFile flips IsSelected.
    /// </summary>
    public class PickFileItemModel : Models.BaseModel
    {
        private bool isSelected;
        public EmailAttachments Attachment { get; set; }

        private Color _getColor = Color.Default;
        private string _filePicture = "";
        private string _fileSize = "";
        public string FileSize 
        {
            set 
            {
                _fileSize = value;
                OnPropertyChanged("FileSize");
            }
            get
            {
                return _fileSize;
            }
        }
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;

                OnPropertyChanged("IsSelected");
            }
        }
        public Color GetColor
        {
            get
            {
                return _getColor;
            }
            set
            {
                _getColor = value;
                OnPropertyChanged("GetColor");
            }
        }
        public string FilePicture
        {
            get
            {
                return _filePicture;
            }
            set
            {
                _filePicture = value;
                OnPropertyChanged("FilePicture");
            }
        }
        public PickFileItemModel()
        {

        }
    }
}

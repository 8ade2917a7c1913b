/*
 * Shows a bottom action sheet titled with the attach-file text that offers three ways to add an
 * attachment: choosing a file, taking a photo, or choosing photos. Each choice hands off to
 * DeviceControlManager. Callers reach the single shared object through Instance, because the
 * constructor is private.
 */
using System;
using Xamarin;
using Essentials = Xamarin.Essentials;
using Acr.UserDialogs;
using Elronia.Helpers.EmailHelpers;
using Elronia.ViewModels.EmailViewModels;
using Elronia.CustomRenderers;
using Elronia.Resx;
using Elronia.Managers;
using Elronia.Models.EmailModels;
using Elronia.Models;

namespace Elronia.Templates.EmailMessPageTemplates
{
    public class EmailSendTemplates
    {
        /// <summary>
        /// Private so that Instance stays the only object of this class.
        /// </summary>
        private EmailSendTemplates()
        {
        }

        public static EmailSendTemplates Instance { get; } = new EmailSendTemplates();

        public void GetEmailAttachments()
        {
            //showActionSheets
            var config = new ActionSheetConfig();//訊息
            config.Title = AppResources.AttachFile;
            config.UseBottomSheet = true;

            string deviceFile = null;
            string deviceTakePhoto = null;
            string devicePhoto = null;

            // Icon paths differ per platform: iOS looks under an images folder and Android uses
            // bare names. On any other platform all three stay null.
            if (Xamarin.Forms.Device.RuntimePlatform.Equals(Xamarin.Forms.Device.Android))
            {
                deviceFile = "devicefile.png";
                deviceTakePhoto = "devicetakephoto.png";
                devicePhoto = "devicephoto.png";
            }

            if (Xamarin.Forms.Device.RuntimePlatform.Equals(Xamarin.Forms.Device.iOS))
            {
                deviceFile = "images/devicefile.png";
                deviceTakePhoto = "images/devicetakephoto.png";
                devicePhoto = "images/devicephoto.png";
            }

            config.Add(AppResources.ChooseFiles, () =>//選擇檔案
            {
                DeviceControlManager.Instance.PickFile();
            }, deviceFile);

            config.Add(AppResources.TakePhoto, async () =>//拍照
            {
                // Takes a photo with the same argument of 90 that PickPhoto receives.
                await DeviceControlManager.Instance.TakePhoto(90);
            }, deviceTakePhoto);

            config.Add(AppResources.ChoosePhotos, async () =>//選擇相片
            {
                await DeviceControlManager.Instance.PickPhoto(90);
            }, devicePhoto);

            // Only displays the sheet and returns. The chosen handler runs later, when the user
            // taps an option.
            UserDialogs.Instance.ActionSheet(config);
        }
    }
}

/*
 * Holds one static Attachments list that all code shares; PickDataBaseFileiOSViewModel replaces it
 * with the picked attachments when its Done command runs.
 */
using System.Collections.Generic;
using Elronia.Models.EmailModels;
using Elronia.Views.EmailViews;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Elronia.ViewModels.EmailViewModels
{
    public class EmailViewModel:BaseViewModel
    {
        public static List<EmailAttachments> Attachments { get; set; } = new List<EmailAttachments>();
        
        public EmailViewModel()
        {
        }
    }
}

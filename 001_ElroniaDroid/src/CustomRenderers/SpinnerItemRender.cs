/*
 * Defines two Java-backed holders for a spinner of mail accounts. One keeps references to an
 * item's icon, name and image views. The other pairs a MailBoxUser with a display name, an int
 * icon and a current-account flag.
 */
using System;
using Android.Widget;
using Elronia.Models.EmailModels;

namespace Elronia.Droid.CustomRenderers
{
    /// <summary>
    /// Deriving from Java.Lang.Object lets instances be handed to Android APIs that take Java
    /// objects.
    /// </summary>
    internal class SpinnerViewHolder : Java.Lang.Object
    {
        public ImageView EmailIcon { get; set; }
        public TextView EmailName { get; set; }
        public ImageView OtherImage { get; set; }
        public ImageView IsEmail { get; set; }
    }


    /// <summary>
    /// Plain getter and setter pairs over private fields; no setter checks its input, so null users
    /// or names are stored as given.
    /// </summary>
    public class SpinnerMailUser : Java.Lang.Object
    {
        private MailBoxUser mailBoxUser;
        private string name;
        private int icon;
        private bool isCurrent;

        public SpinnerMailUser(MailBoxUser mailBoxUser, string name, int icon,bool isCurrent)
        {
            this.mailBoxUser = mailBoxUser;
            this.name = name;
            this.icon = icon;
            this.isCurrent = isCurrent;
        }

        public MailBoxUser GetMailBoxUser()
        {
            return mailBoxUser;
        }

        public void SetMailBoxUser(MailBoxUser mailBoxUser)
        {
            this.mailBoxUser = mailBoxUser;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string name)
        {
            this.name = name;
        }

        public int GetIcon()
        {
            return icon;
        }

        public void SetIcon(int icon)
        {
            this.icon = icon;
        }

        public bool GetIsCurrent()
        {
            return isCurrent;
        }

        public void SetIsCurrent(bool isCurrent)
        {
            this.isCurrent = isCurrent;
        }
    }

}

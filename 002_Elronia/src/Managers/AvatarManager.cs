/*
 * Hands out placeholder and icon images for contacts, rooms and info entries through one
 * process-wide singleton. Each getter picks a bundled file by platform: a bare file name on
 * Android, or the same name under an images/ folder on iOS and UWP. The four Default images are
 * created on first use and cached in static fields. The remaining getters build a new ImageSource
 * on every access, and if that throws they log the message through LogManager and return null.
 */
using System;
using System.Net.Http;

using Elronia.Models;

using Xamarin.Forms;

namespace Elronia.Managers
{
    public class AvatarManager
    {
        /// <summary>
        /// Created eagerly by the static initializer; the private constructor leaves Instance as
        /// the only way to reach it.
        /// </summary>
        private static AvatarManager _instance = new AvatarManager();
        public static AvatarManager Instance { get { return _instance; } }

        private AvatarManager()
        {
        }
        
        /// <summary>
        /// Null until the first successful get. On a platform other than Android, iOS or UWP it
        /// stays null, so every later get repeats the lookup.
        /// </summary>
        private static ImageSource _defaultAvatarImageSource = null;
        public ImageSource DefaultAvatarImageSource
        {
            get
            {
                // Lazy initialisation: the first get creates the image and later gets return the
                // same cached object.
                if (_defaultAvatarImageSource == null)
                {
                    // Any exception from ImageSource.FromFile is swallowed, and the field stays
                    // null so the next get tries again.
                    try
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            _defaultAvatarImageSource = ImageSource.FromFile("placeholder_contact.png");
                        }
                        else if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP)
                        {
                            _defaultAvatarImageSource = ImageSource.FromFile("images/placeholder_contact.png");
                        }
                    }
                    catch (Exception)
                    {                        
                    }
                }

                return _defaultAvatarImageSource;
            }
        }

        private static ImageSource _defaultRoomImageSource = null;
        /// <summary>
        /// Loads the same placeholder_contact file as DefaultAvatarImageSource but caches a
        /// separate ImageSource object in its own field.
        /// </summary>
        public ImageSource DefaultRoomImageSource
        {
            get
            {
                if (_defaultRoomImageSource == null)
                {
                    try
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            _defaultRoomImageSource = ImageSource.FromFile("placeholder_contact.png");
                        }
                        else if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP)
                        {
                            _defaultRoomImageSource = ImageSource.FromFile("images/placeholder_contact.png");
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return _defaultRoomImageSource;
            }
        }

        private static ImageSource _defaultGroupChatRoomImageSource = null;
        /// <summary>
        /// Same lazy, platform-dependent caching as the avatar getter, backed by placeholder_group.
        /// </summary>
        public ImageSource DefaultGroupChatRoomImageSource
        {
            get
            {
                if (_defaultGroupChatRoomImageSource == null)
                {
                    try
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            _defaultGroupChatRoomImageSource = ImageSource.FromFile("placeholder_group.png");
                        }
                        else if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP)
                        {
                            _defaultGroupChatRoomImageSource = ImageSource.FromFile("images/placeholder_group.png");
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return _defaultGroupChatRoomImageSource;
            }
        }

        private static ImageSource _defaultPlaceholderErrorImageSource = null;
        /// <summary>
        /// Same caching pattern, backed by placeholder_image.
        /// </summary>
        public ImageSource DefaultPlaceholderErrorImageSource
        {
            get
            {
                if (_defaultPlaceholderErrorImageSource == null)
                {
                    try
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            _defaultPlaceholderErrorImageSource = ImageSource.FromFile("placeholder_image.png");
                        }
                        else if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP)
                        {
                            _defaultPlaceholderErrorImageSource = ImageSource.FromFile("images/placeholder_image.png");
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return _defaultPlaceholderErrorImageSource;
            }
        }

        /// <summary>
        /// Unlike the cached defaults, this builds a new ImageSource on each get, and on failure it
        /// logs and returns null instead of throwing.
        /// </summary>
        public ImageSource SpreadToElroNiaRoomImageSource
        {
            get
            {
                try
                {
                    // On a platform other than Android, iOS or UWP, the name stays empty and is
                    // still passed to FromFile.
                    string name = string.Empty;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        name = "email_green.png";
                    }
                    else if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP)
                    {
                        name = "images/email_green.png";
                    }

                    return ImageSource.FromFile(name);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("AvatarManager - Error creating email chat room image. " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Per-call construction with the same log-then-null fallback, backed by attention.png.
        /// </summary>
        public ImageSource AttentionImageSource
        {
            get
            {
                try
                {
                    string name = string.Empty;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        name = "attention.png";
                    }
                    else if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP)
                    {
                        name = "images/attention.png";
                    }

                    return ImageSource.FromFile(name);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("AvatarManager - Error creating huawei protected app info chat room image. " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Per-call construction backed by placeholderelronia.png. Each get returns a fresh object,
        /// so comparing references across two gets will not find them equal.
        /// </summary>
        public ImageSource ElroNiaInfoImageSource
        {
            get
            {
                try
                {
                    string name = string.Empty;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        name = "placeholderelronia.png";
                    }
                    else if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP)
                    {
                        name = "images/placeholderelronia.png";
                    }

                    return ImageSource.FromFile(name);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("AvatarManager - Error creating elronia info chat room image. " + ex.Message);
                    return null;
                }
            }
        }


        /// <summary>
        /// Per-call construction backed by groupchathistory.png, with the same logging fallback.
        /// </summary>
        public ImageSource GroupChatHistoryImageSource
        {
            get
            {
                try
                {
                    string name = string.Empty;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        name = "groupchathistory.png";
                    }
                    else if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP)
                    {
                        name = "images/groupchathistory.png";
                    }

                    return ImageSource.FromFile(name);
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Log("AvatarManager - Error creating groupchathistory chat room image. " + ex.Message);
                    return null;
                }
            }
        }
    }
}

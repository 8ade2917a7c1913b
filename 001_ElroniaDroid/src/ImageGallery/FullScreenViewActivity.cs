/*
 * A full-screen, portrait-only viewer that shows either the images of one chat room or a single
 * avatar in a swipeable pager. OnCreate reads the launching intent. A ChatImageId of zero or more
 * selects the chat room gallery; otherwise a non-empty AvatarFilePath selects the avatar. The
 * gallery loads the room's images, cuts them to a window of at most maxImages around the requested
 * one, and opens the pager at that image. OnDestroy disposes the adapter so it drops its image
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Elronia.Droid;
using Elronia.Managers;
using Elronia.Models;

namespace Elronia.Droid.ImageGallery
{
    [Android.App.Activity(Name = "cn.cyrifen.im.FullScreenViewActivity", Theme = "@style/MyTheme2", MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTask, Immersive = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class FullScreenViewActivity : Activity
    {
        FullScreenImageAdapter adapter;
        ZoomableViewPager viewPager;
        int _navBarHeight;
        /// <summary>
        /// The size of the window of images loaded around the requested one; ShowChatImages keeps
        /// it even.
        /// </summary>
        int maxImages = 12;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
                            
            Window.AddFlags(Android.Views.WindowManagerFlags.Fullscreen);
            // From API 21, the navigation bar is made translucent and its height is passed through
            // the adapter to each image view.
            if ((int)Build.VERSION.SdkInt >= 21) //Lollipop is 21
            {

                this._navBarHeight = Utils.GetNavBarHeight(this);
                Window.DecorView.SetFitsSystemWindows(false);
                Window.AddFlags(WindowManagerFlags.TranslucentNavigation);

            }

            SetContentView(Resource.Layout.activity_full_screen_view);

            var intent = this.Intent;
            var avatarFilePath = intent.GetStringExtra("AvatarFilePath");

            var jidBare = intent.GetStringExtra("FromJidBare");
            // The default of -1 applies when the extra is missing, which sends control to the
            // avatar branch.
            int chatImageId = intent.GetIntExtra("ChatImageId", -1);

            if (chatImageId >= 0)
            {
                ShowChatImages(jidBare, chatImageId);
            }

            else if (!string.IsNullOrWhiteSpace(avatarFilePath))
            {
                ShowAvatar(avatarFilePath);
            }
        }

        protected override void OnDestroy()
        {
            if (adapter != null)
            {
                // Disposing unhooks the adapter's PropertyChanged handlers from every ChatImage.
                adapter.Dispose();
            }
            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Permission results are passed on to the Permissions plugin so that its requests
            // receive their answers.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void ShowChatImages(string jidBare, int chatImageId)
        {
            try
            {
                var chatImagesToTransform = App.ElroniaDB.GetChatImagesByRoomJid(jidBare).ToList();
                var chatImages = new List<ChatImage>();

                int desiredImageIndex = 0;
                var desiredChatImage = chatImagesToTransform.Where(x => x.id == chatImageId).FirstOrDefault();

                // An even size lets the window split into equal halves before and after the
                // requested image.
                if(maxImages % 2 == 1)
                {
                    maxImages += 1;
                }

                // IndexOf gives -1 if the id was not found; the start-of-list case below covers
                // that.
                desiredImageIndex = chatImagesToTransform.IndexOf(desiredChatImage);

                // How the window is chosen with 12 images out of 20: index 10 gives the range 4 to
                // 15. Any index under 6 starts the range at 0. An index of 14 or more takes the
                // last 12, so index 17 gives the range 8 to 19.
                if (chatImagesToTransform.Count > maxImages)
                {
                    int index = desiredImageIndex - (maxImages / 2);
                    int count = maxImages;

                    if (desiredImageIndex < maxImages / 2)
                    {
                        index = 0;
                    }
                    else if (desiredImageIndex >= chatImagesToTransform.Count - maxImages / 2)
                    {
                        // This simplifies to Count - maxImages, the start of the last full window.
                        index = desiredImageIndex - maxImages + (chatImagesToTransform.Count - desiredImageIndex);
                    }

                    chatImagesToTransform = chatImagesToTransform.GetRange(index, count);
                }

                //get the desiredchatimage again after the list has been changed
                desiredChatImage = chatImagesToTransform.Where(x => x.id == chatImageId).FirstOrDefault();
                // If the requested image is not in the list, the pager opens on the last image.
                desiredImageIndex = desiredChatImage == null ? chatImagesToTransform.Count - 1 : chatImagesToTransform.IndexOf(desiredChatImage);

                if (desiredImageIndex < 0)
                {
                    desiredImageIndex = 0;
                }


                adapter = new FullScreenImageAdapter(this, chatImagesToTransform, _navBarHeight);

                viewPager = FindViewById<ZoomableViewPager>(Resource.Id.viewPager);
                // One page on each side of the current page is kept alive.
                viewPager.OffscreenPageLimit = 1;
                viewPager.Adapter = adapter;
                viewPager.CurrentItem = desiredImageIndex;
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log("FullScreenViewActivity - ShowChatImages - " + ex);
            }
            
        }

        private void ShowAvatar(string avatarFilePath)
        {
            // Both paths point to the same file, so the adapter treats the avatar as fully loaded:
            // zooming is on, the spinner is hidden and nothing is downloaded.
            ChatImage chatImage = new ChatImage { SmallImageFilePath = avatarFilePath, ImageFilePath = avatarFilePath };
            adapter = new FullScreenImageAdapter(this, new List<ChatImage> { chatImage }, _navBarHeight);
            viewPager = FindViewById<ZoomableViewPager>(Resource.Id.viewPager);
            viewPager.OffscreenPageLimit = 1;
            viewPager.Adapter = adapter;
            viewPager.CurrentItem = 0;
        }
    }
}

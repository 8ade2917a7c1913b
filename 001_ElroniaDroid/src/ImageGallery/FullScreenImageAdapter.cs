/*
 * Supplies the pages of a full-screen image pager, one page per ChatImage, and keeps those pages
 * current as images download. Each page is inflated from a layout, tagged with the image id and
 * filled by Picasso. It uses the full image when both the thumbnail and full paths exist;
 * otherwise it uses the thumbnail and requests the missing files. The adapter listens to
 * PropertyChanged on every image from construction until Dispose. When a path changes, UpdateView
 * finds the page by its tag on the UI thread and reloads it. A single tap on a page closes the
 * activity, and a long press offers to save the full image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.IO;
using Square.Picasso;
using Elronia.Droid;
using Elronia.Droid.ImageGallery;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Resx;
using AndroidX.ViewPager.Widget;
using AView = Android.Views.View;
using ADevice = Xamarin.Forms.Device;
using System.ComponentModel;

namespace Elronia.Droid.ImageGallery
{
    public class FullScreenImageAdapter : PagerAdapter
    {
        private LayoutInflater inflater;
        FullScreenViewActivity _activity;
        List<ChatImage> _chatImages;
        /// <summary>
        /// This is the upper bound in pixels for both sides of decoded non-GIF images. Larger
        /// images are scaled down to fit inside it; smaller ones are left as they are.
        /// </summary>
        const int MAX_IMAGE_SIZE = 1000;
        int _navBarHeight;
        private ProgressBar progressDialog;
        /// <summary>
        /// Stops Dispose from unsubscribing a second time.
        /// </summary>
        private bool disposed = false;

        public FullScreenImageAdapter(FullScreenViewActivity activity, List<ChatImage> chatImages, int navBarHeight)
        {
            _activity = activity;
            _chatImages = chatImages;
            _navBarHeight = navBarHeight;
            progressDialog = new ProgressBar(activity);

            foreach(ChatImage cI in _chatImages)
            {
                // These subscriptions last until Dispose, so the owning activity has to dispose
                // the adapter to drop them.
                cI.PropertyChanged += OnChatImagePropertyChanged;
            }
        }

        public override int Count 
        {
            get
            {
                return _chatImages.Count;
            }
        }

        public override bool IsViewFromObject(AView view, Java.Lang.Object obj)
        {
            // InstantiateItem returns the page layout itself, so an identity comparison matches a
            // view to its page.
            return view == (RelativeLayout)obj;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            ChatImage chatImage = _chatImages.ElementAt(position);
            string filePath = "";
                
            // If either path is missing, the page goes into loading mode. It shows the thumbnail
            // path, which may itself be empty, and asks for whichever files are absent; the
            // results come back through PropertyChanged.
            if (string.IsNullOrWhiteSpace(chatImage.SmallImageFilePath) || string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
            {
                filePath = chatImage.SmallImageFilePath;

                if (string.IsNullOrWhiteSpace(chatImage.SmallImageFilePath))
                {
                    chatImage.DownloadThumbnail();
                }

                if (string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
                {
                    chatImage.DownloadImage();
                }
            }
            else
            {
                filePath = chatImage.ImageFilePath;
            }


            inflater = (LayoutInflater)_activity.GetSystemService(Context.LayoutInflaterService);
            var viewLayout = inflater.Inflate(Resource.Layout.full_screen_view_pager_image, null,false);
            // UpdateView later uses this id tag to find the page inside the pager.
            viewLayout.Tag = chatImage.id;

            ZoomableImageView imageView =
                (ZoomableImageView)viewLayout.FindViewById(Resource.Id.iv_image);
            imageView.ChatImage = chatImage;
            imageView.NavBarHeight = _navBarHeight;
            // DestroyItem removes these handlers again, so a destroyed page keeps no link to the
            // adapter.
            imageView.SingleTap += OnSingleTap;
            imageView.DoubleTap += OnDoubleTap;
            imageView.LongPress += OnLongPress;

            if (!string.IsNullOrWhiteSpace(filePath))
            {
				// Paths that start with http load as URLs and all others as local files. GIFs load
				// without Resize, while other images are scaled down to fit MAX_IMAGE_SIZE.
				bool isGif = filePath.ToLower().EndsWith(".gif");
				if (filePath.ToLower().StartsWith("http"))
                {
					if (isGif) { Picasso.With(_activity).Load(filePath).Into(imageView); }
					else { Picasso.With(_activity).Load(filePath).Resize(MAX_IMAGE_SIZE, MAX_IMAGE_SIZE).OnlyScaleDown().CenterInside().Into(imageView); }

				}
                else
                {
					if (isGif) { Picasso.With(_activity).Load(new File(filePath)).Into(imageView); }
					else { Picasso.With(_activity).Load(new File(filePath)).Resize(MAX_IMAGE_SIZE, MAX_IMAGE_SIZE).OnlyScaleDown().CenterInside().Into(imageView); }

				}

			}
            // Zooming and hiding the spinner wait for the full image. A thumbnail-only page keeps
            // its progress bar until UpdateView receives ImageFilePath.
            if (!string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
            {
                imageView.CanPanAndPinch = true;
                viewLayout.FindViewById<ProgressBar>(Resource.Id.progressBar).Visibility = ViewStates.Gone;
            }

            ((ViewPager)container).AddView(viewLayout);

            return viewLayout;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj)
        {
            ChatImage chatImage = _chatImages.ElementAt(position);
            RelativeLayout relativeLayout = (RelativeLayout)obj;
            ZoomableImageView imageView =
                (ZoomableImageView)relativeLayout.FindViewById(Resource.Id.iv_image);
            
            if(imageView != null)
            {
                imageView.SingleTap -= OnSingleTap;
                imageView.DoubleTap -= OnDoubleTap;
                imageView.LongPress -= OnLongPress;
                relativeLayout.RemoveView(imageView);
            }

            ((ViewPager)container).RemoveView(relativeLayout);

        }

        private void UpdateView(ChatImage chatImage, string propertyName)
        {
            // Android views may only be touched on the UI thread, so the lookup and reload are
            // posted there.
            ADevice.BeginInvokeOnMainThread(() => 
            {
                try
                {
                    ZoomableViewPager vp = _activity.FindViewById<ZoomableViewPager>(Resource.Id.viewPager);
                    if(vp != null)
                    {
                        // Only pages the pager currently holds are found. For any other page the
                        // view is null and nothing happens; InstantiateItem picks up the new path
                        // when that page is built.
                        var view = (RelativeLayout)vp.FindViewWithTag(chatImage.id);

                        var ivImage = (ZoomableImageView)view?.FindViewById(Resource.Id.iv_image);
                        var pb = (ProgressBar)view?.FindViewById(Resource.Id.progressBar);

                        if(ivImage != null)
                        {
                            // A full image enables pan and pinch and hides the spinner. A
                            // thumbnail change only reloads the picture.
                            if (propertyName == "ImageFilePath")
                            {
                                Picasso.With(_activity).Load(new File(chatImage.ImageFilePath)).Resize(MAX_IMAGE_SIZE, MAX_IMAGE_SIZE).OnlyScaleDown().CenterInside().Into(ivImage);
                                ivImage.CanPanAndPinch = true;
                                if(pb != null) { pb.Visibility = ViewStates.Gone; }
                            }
                            else
                            {
                                Picasso.With(_activity).Load(new File(chatImage.SmallImageFilePath)).Resize(MAX_IMAGE_SIZE, MAX_IMAGE_SIZE).OnlyScaleDown().CenterInside().Into(ivImage); ;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {                    
                } 
            });            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                disposed = true;
                try
                {
                    foreach (ChatImage cI in _chatImages)
                    {
                        cI.PropertyChanged -= OnChatImagePropertyChanged;
                    }
                }
                catch (Exception ex)
                {
                    
                }
            }

            base.Dispose(disposing);
        }

        void OnChatImagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ChatImage chatImage = (ChatImage)sender;

            // Only the two path properties trigger a reload; other property changes are ignored.
            if(e.PropertyName == "SmallImageFilePath" || e.PropertyName == "ImageFilePath")
            {                
                UpdateView(chatImage, e.PropertyName);
            }
        }

        private void OnSingleTap(object sender, Xamarin.Forms.Point e)
        {
            _activity.Finish();
        }

        private void OnDoubleTap(object sender, Xamarin.Forms.Point e){}

        private void OnLongPress(object sender, Xamarin.Forms.Point e)
        {
            var chatImage = ((ZoomableImageView)sender).ChatImage;
            // Saving is offered only after the full image file exists.
            if (chatImage != null && !string.IsNullOrWhiteSpace(chatImage.ImageFilePath))
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(_activity).SetMessage(AppResources.SaveImageAlert).SetNegativeButton(AppResources.Cancel, delegate { }).SetPositiveButton(AppResources.Save, delegate
                    {
                        if (ChatManager.Instance.SaveChatImage(chatImage))
                        {
                            DeviceControlManager.Instance.ShowToast(AppResources.ImageSaveSuccess, 2);
                        }
                        else
                        {
                            DeviceControlManager.Instance.ShowToast(AppResources.SaveImageError, 2);
                        }
                    });
                // The dialog is posted to the UI thread, where Android requires dialogs to be
                // shown.
                ADevice.BeginInvokeOnMainThread(() =>
                    {
                        builder.Show();
                    });
            }
        }
    }
}

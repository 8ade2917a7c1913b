using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Provider;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using Elronia.Droid.Helpers;
using Elronia.Managers;
using Elronia.Models;
using Elronia.Views;
using AndroidURI = Android.Net.Uri;

namespace Elronia.Droid.Helpers
{
    /// <summary>
    /// Turns the gallery picker result into file paths and sends them to the current chat room.
    /// </summary>
    public class SelectPhotosHelper
    {

        public void HandleImageGallerySelection(Result resultCode, Intent data)
        {
            try
            {
                if ((int)resultCode == (int)Result.Ok)
                {
                    //Let's check for the extra that tells us how many photos to expect back
                    int numPhotos = data.GetIntExtra("count", 50);//Default to 50 if we can't find the count

                    String pathToImage = String.Empty;

                    List<String> pathsToImages = new List<string>();
                    if (data != null)
                    {
                        var clipData = data.ClipData;
                        if (clipData != null) //If the user selected multiple images
                        {
                            // Multiple picks arrive in ClipData and a single pick in Data. The
                            // limit check lets up to numPhotos + 1 items through.
                            for (int i = 0; i < clipData.ItemCount; i++)
                            {
                                if (i > numPhotos) break;
                                AndroidURI uri = clipData.GetItemAt(i).Uri;
                                pathToImage = GetPathToImage(uri);
                                if (pathToImage != null) pathsToImages.Add(pathToImage);
                            }
                        }
                        else //Logic for selecting just one image
                        {
                            AndroidURI uri = data.Data;
                            pathToImage = GetPathToImage(uri);
                            if (pathToImage != null) pathsToImages.Add(pathToImage);
                        }

                        ChatRoom currentChatRoom = ChatManager.Instance.CurrentChatRoom;
                        // Nothing is sent when no room is open.
                        if (pathsToImages.Count > 0 && currentChatRoom != null)
                        {
                            ChatManager.Instance.SendMultipleImages(pathsToImages, currentChatRoom);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                LogManager.Instance.Log ("SelectPhotosHelper - HandleImageGallerySelection ERROR: " + ex.Message);          
            }
        }

        /// <summary>
        /// Turns a document URI into a file path: takes the id after the last colon, then looks up
        /// the file path column in MediaStore images. Null is returned if the second query gives no
        /// cursor or no row.
        /// </summary>
        private String GetPathToImage(AndroidURI uri)
        {
            String docId = String.Empty;
            using (ICursor cursor = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext.ContentResolver.Query(uri, null, null, null, null))
            {
                cursor.MoveToFirst();
                String ID = cursor.GetString(0);
                docId = ID.Substring(ID.LastIndexOf(":") + 1);
            }

            String path = null;
            String selection = "_id =? ";
            using (ICursor cursor = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, null, selection, new String[] { docId }, null))
            {
                if (cursor == null) return path;
                //Grab the column ID
                var columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                if (!cursor.MoveToFirst()) return path;
                path = cursor.GetString(columnIndex);
            }
            return path;
        }



    }  //End SelectPhotosHelpers
}

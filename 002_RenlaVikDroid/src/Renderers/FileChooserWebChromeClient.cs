/*
 * Lets a WebView's file inputs open an Android chooser that offers an image picker and, when a
 * camera app exists and a temp file can be made, a photo capture option. OnShowFileChooser stores
 * the WebView's callback and the capture file in fields, starts the chooser through MainActivity,
 * and routes the result into OnActivityResult. That method answers the stored callback with the
 * picked URIs, the captured file's URI or null, and clears the callback so each chooser request is
 * answered once. The openFileChooser entry point only forwards to the delegate supplied at
 * construction.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using Java.IO;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.Platform.Android;


namespace RenlaVik.Droid.Renderers
{
    class FileChooserWebChromeClient : WebChromeClient
    {
        /// <summary>
        /// Held from OnShowFileChooser until OnActivityResult answers it; it is set to null after
        /// answering so a later result cannot reach it twice.
        /// </summary>
        IValueCallback chosenFilesCallback;
        /// <summary>
        /// Passed to StartActivity and checked in OnActivityResult; a result with another code
        /// skips both delivery branches and ends in the null fallback.
        /// </summary>
        private static int FileChooserRequestCode = 1;
        MainActivity activity;
        /// <summary>
        /// Temp file handed to the camera as its output, read back when the result carries no
        /// parsable URIs.
        /// </summary>
        Java.IO.File captureImageFile;
        Intent captureIntent;
        Action<IValueCallback, Java.Lang.String, Java.Lang.String> callback;

        int requestPermissions = 2;

        public FileChooserWebChromeClient(Action<IValueCallback, Java.Lang.String, Java.Lang.String> callback, MainActivity context)
        {
            activity = context;
            this.callback = callback;
        }
        /// <summary>
        /// Hands all three arguments unchanged to the delegate given at construction; no chooser is
        /// started here.
        /// </summary>
        public void openFileChooser(IValueCallback uploadMsg, Java.Lang.String acceptType, Java.Lang.String capture)
        {
            callback(uploadMsg, acceptType, capture);


        }
        [Register("onShowFileChooser", "(Landroid/webkit/WebView;Landroid/webkit/ValueCallback;Landroid/webkit/WebChromeClient$FileChooserParams;)Z", "GetOnShowFileChooser_Landroid_webkit_WebView_Landroid_webkit_ValueCallback_Landroid_webkit_WebChromeClient_FileChooserParams_Handler")]
        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            var currentApplication = (App)Xamarin.Forms.Application.Current;
            currentApplication.IsDefaultBackgroundCall = false;
            // Returning true below makes this class responsible for answering the callback, which
            // OnActivityResult does on each path where it is still set.
            chosenFilesCallback = filePathCallback;
            string path = null;

            var intent = new Intent(MediaStore.ActionImageCapture);
            // ResolveActivity returns null when no installed app handles image capture, and then
            // only the picker is offered.
            var canTakePhoto = intent.ResolveActivity(Application.Context.PackageManager) != null;
            if (canTakePhoto)
            {
                Java.IO.File outPutMediaFile = null;
                try
                {
                    outPutMediaFile = createImageFile();
                    intent.PutExtra("PhotoPath", path);

                }
                catch (Java.IO.IOException ex)
                {
                    Crashes.TrackError(ex);
                }
                if (outPutMediaFile != null)
                {
                    path = "file:" + outPutMediaFile.AbsolutePath;
                   
                    // The camera app gets a FileProvider content URI rather than a file URI; the
                    // authority string must match a provider declared in the manifest.
                    var uriSavedImage = FileProvider.GetUriForFile(activity, "com.obravoapps.workmatters.fileprovider", outPutMediaFile);
                    intent.PutExtra(MediaStore.ExtraOutput, uriSavedImage);
                    captureImageFile = outPutMediaFile;
                    captureIntent = intent;
                }
                else
                {
                    // Without an output file the capture intent is dropped, so intentArray below
                    // ends up empty.
                    captureImageFile = null;
                    intent = null;
                    captureIntent = null;
                }
            }
            var pickIntent = new Intent(Intent.ActionGetContent);
            pickIntent.AddCategory(Intent.CategoryOpenable);
            pickIntent.SetType("image/*");
            Intent[] intentArray;
            if (intent != null)
            {
                intentArray = new Intent[] { intent };
            }
            else
            {
                intentArray = new Intent[0];
            }
            var chooserIntent = new Intent(Intent.ActionChooser);
            chooserIntent.PutExtra(Intent.ExtraIntent, pickIntent);
            chooserIntent.PutExtra(Intent.ExtraTitle, "Image Chooser");
            // Initial intents appear beside the picker in the chooser, so the camera shows up as
            // an extra choice.
            chooserIntent.PutExtra(Intent.ExtraInitialIntents, intentArray);
            // The lambda forwards the request code, result code and data into OnActivityResult.
            activity.StartActivity(Intent.CreateChooser(chooserIntent, "File Chooser"), FileChooserRequestCode, ((request, response, responseData) => OnActivityResult(request, response, responseData)));
            
            return true;
        }

        /// <summary>
        /// Checks in order: cancellation, URIs parsed from the returned data, the captured photo
        /// file, then a null answer if nothing matched.
        /// </summary>
        void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode.Equals(Result.Canceled))
            {
                chosenFilesCallback.OnReceiveValue(null);
                chosenFilesCallback = null;
                captureImageFile = null;
                return;
            }

            if (data != null)
            {
                if (requestCode == FileChooserRequestCode)
                {
                    if (this.chosenFilesCallback == null)
                        return;

                    // ParseResult returns null when the result holds no usable URI, which lets
                    // control fall through to the captured-file check.
                    Android.Net.Uri[] result = WebChromeClient.FileChooserParams.ParseResult((int)resultCode, data);
                    if (result != null)
                    {

                        chosenFilesCallback.OnReceiveValue(result);
                        chosenFilesCallback = null;
                        return;
                    }
                }
            }

            // captureImageFile is null when no capture file was made.
            if (captureImageFile != null && captureImageFile.AbsolutePath != null)
            {
                Java.IO.File file = new Java.IO.File(captureImageFile.AbsolutePath);
                if (file.Exists() && requestCode == FileChooserRequestCode)
                {
                    if (this.chosenFilesCallback == null)
                        return;

                    // The photo is reported with a file URI built from the temp file's absolute
                    // path.
                    Android.Net.Uri result = Android.Net.Uri.FromFile(file);
                    chosenFilesCallback.OnReceiveValue(new Android.Net.Uri[] { result });
                    chosenFilesCallback = null;
                    captureImageFile = null;
                    return;
                }
            }
            // An unmatched result still answers with null so the pending file request is closed.
            if (this.chosenFilesCallback != null)
            {
                chosenFilesCallback.OnReceiveValue(null);
                chosenFilesCallback = null;
            }
        }
        /// <summary>
        /// Builds the name prefix from the current tick count and lets CreateTempFile add its own
        /// suffix and the .jpg extension, creating an empty file in the app's external files
        /// directory; an IOException from here is caught in OnShowFileChooser.
        /// </summary>
        public static Java.IO.File createImageFile()
        {
            string time_stamp = DateTime.Now.Ticks.ToString();
            string file_name = "ObraVo_" + time_stamp;
            Java.IO.File my_dir = Application.Context.GetExternalFilesDir("");
            if (!my_dir.Exists())
            {
                my_dir.Mkdirs();
            }
            Java.IO.File image = Java.IO.File.CreateTempFile(file_name, ".jpg", my_dir);
            return image;
        }
    }
}

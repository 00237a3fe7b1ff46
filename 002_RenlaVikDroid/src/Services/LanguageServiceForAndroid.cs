/*
 * Returns the language code of the device's display locale, such as en or de, or null if it cannot
 * be read.
 */
using System;
using Java.Lang;
using Java.Util;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Services;

[assembly: Xamarin.Forms.Dependency(typeof(RenlaVik.Droid.Services.LanguageServiceForAndroid))]
namespace RenlaVik.Droid.Services
{
    public class LanguageServiceForAndroid : ILanguageService
    {
        public LanguageServiceForAndroid()
        {
        }

        public string GetDeviceLanguage()
        {
            try
            {
                var category = Java.Util.Locale.Category.Display;

                if(category !=  null){

                    var locale = Java.Util.Locale.GetDefault(category);
                    if (locale != null){
                        return locale.Language;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures are sent to App Center and the caller receives null, so callers must
                // handle a missing language.
                Crashes.TrackError(ex);
            }
            return null;
        }
    }
}

using System;
using System.Text.RegularExpressions;
using Microsoft.AppCenter.Crashes;
using RenlaVik.Helpers;
using Xamarin.Forms;

namespace RenlaVik.Controls
{
    /// <summary>
    /// A label whose text holds a link (a web address, an e-mail address or a phone number):
    /// tapping it opens the first one found.
    /// </summary>
    public class HyperLinkLabel : Label
    {
        /// <summary>
        /// Alternatives are tried in order at each position, so the earliest link in the text wins.
        /// A web match runs to the next whitespace. A phone match needs at least seven characters
        /// and must start and end with a digit.
        /// </summary>
        static readonly Regex LinkPattern = new Regex(@"(?<web>https?://\S+|www\.\S+)|(?<mail>[\w.+-]+@[\w-]+(\.[\w-]+)+)|(?<phone>\+?\d[\d\s().-]{5,}\d)");

        public HyperLinkLabel()
        {
            TextDecorations = TextDecorations.Underline;
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnTapped;
            GestureRecognizers.Add(tapGesture);
        }

        async void OnTapped(object sender, EventArgs e)
        {
            try
            {
                Match link = LinkPattern.Match(Text ?? string.Empty);
                if (!link.Success)
                {
                    return;
                }

                string url = link.Value.TrimEnd('.', ',', ')');
                if (link.Groups["mail"].Success)
                {
                    url = "mailto:" + url;
                }
                else if (link.Groups["phone"].Success)
                {
                    // Only digits and '+' stay: "+12 (34) 567-89" dials "tel:+123456789".
                    url = "tel:" + Regex.Replace(url, @"[^\d+]", "");
                }
                else if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    url = "https://" + url;
                }
                await ExternalLoadingHelper.LaunchAsync(url);
            }
            catch (Exception ex)
            {
                // The handler is async void and has no caller to catch errors, so an escaping
                // exception would end the app.
                Crashes.TrackError(ex);
            }
        }
    }
}

/*
 * Backs the about page: it sets the title, builds the version text and offers commands that open
 * the support mail and fixed web addresses with the device's handler.
 */
using System;
using System.Windows.Input;
using EvleDor.Resx;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// The about page: the app's version and the support, web and legal addresses it opens.
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
        public AboutViewModel()
        {
            Title = AppResources.AboutTitle;
            var version = DependencyService.Get<IVersion>();
            // With no version service registered the text stays empty; otherwise it shows the
            // version and then the build, so 2.1 and 40 give "2.1 (40)".
            AppVersion = version == null ? string.Empty : $"{version.Version} ({version.Build})";
        }

        public string AppVersion { get; }

        /// <summary>
        /// The mailto: prefix makes the device open its mail app for the support address.
        /// </summary>
        public ICommand CommandMailSupport => new Command(() => Device.OpenUri(new Uri("mailto:" + ComeOutDataService.MailTo)));

        public ICommand CommandOpenWebsite => new Command(() => Device.OpenUri(new Uri(ComeOutDataService.BlogAddress)));

        public ICommand CommandOpenMinerex => new Command(() => Device.OpenUri(new Uri(ComeOutDataService.WebsiteMinerex)));

        public ICommand CommandOpenIxtanor => new Command(() => Device.OpenUri(new Uri(ComeOutDataService.WebsiteIxtanor)));

        public ICommand CommandLegalNotice => new Command(() => Device.OpenUri(new Uri(AppResources.LinkLegalNotices)));
    }
}

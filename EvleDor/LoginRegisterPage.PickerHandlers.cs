/*
 * Event handlers for the registration page's pickers: they move keyboard focus from birthday to
 * family size to location, and copy the chosen values into the page's view model held in vm.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;
using EvleDor.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleDor
{
    public partial class LoginRegisterPage : ContentPage
    {
        void Handle_BirthdayUnfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(()=>txtFamilySize.Focus());
        }
        void Handle_DateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            this.vm.Birthday = e.NewDate;
        }
        void Handle_FamilySizeUnfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(()=>txtLocation.Focus());
        }
        void Handle_FamilySizeSelected(object sender, System.EventArgs e)
        {
            // SelectedIndex is zero-based, so the first entry becomes a family size of 1; with
            // nothing selected the index is -1, giving 0, which FamilyText shows as the
            // placeholder.
            this.vm.FamilySize = this.pickerFamilySize.SelectedIndex + 1;
        }
    }
}

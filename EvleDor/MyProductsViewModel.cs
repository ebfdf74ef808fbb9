/*
 * Loads the user's products from the local database, sorted by title, and exposes them for
 * binding, then turns a chosen product into navigation. Refresh raises the busy flag around the
 * query, and CleanVM empties the list. A guest's selection opens the product's link, while any
 * other selection pushes a details page onto the current navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.CurrentActivity;
using FormsToolkit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    public class MyProductsViewModel : ViewModelBase
    {

        public MyProductsViewModel()
        {
            Title = Resx.AppResources.TitleMyProducts;
        }

        public async Task Refresh()
        {
            IsBusy = true;
            // Sorting happens in the query, so the bound list arrives already ordered by title.
            Products = await DataService.DbConn.QueryAsync<DBUserProduct>("SELECT * from DBUserProduct Order By Title");
            IsBusy = false;
        }

        List<DBUserProduct> _products;
        public List<DBUserProduct> Products
        {
            get { return _products; }
            set { SetProperty(ref _products, value); }
        }

        public void CleanVM()
        {
            // Setting the list to null through the property notifies bindings that it was cleared.
            Products = null;
        }

        public DBUserProduct SelectedProduct
        {
            set
            {
                // A null selection is ignored, so clearing a selection triggers nothing.
                if (value != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnPropertyChanged("SelectedProduct");
                        // Outside guest mode, the main page must be a MasterDetailPage whose
                        // Detail is a NavigationPage for the push to work.
                        if (Helpers.Settings.Current.User != null && Helpers.Settings.Current.User.IsGuest) // guest just open URL
                        {
                            // A missing, relative or malformed link opens nothing.
                            if (Uri.TryCreate(value.MoreInfo, UriKind.Absolute, out var uri))
                                Device.OpenUri(uri);
                        }
                        else
                        {
                            ((Application.Current.MainPage as MasterDetailPage).Detail as NavigationPage).Navigation.PushAsync(new ProductDetailsPage(value));
                        }
                    });
                }
            }
            // The getter always returns null, so bindings never read back a stored selection.
            get { return null; }
        }

    }
}

/*
 * Edits the owned flag, serial number and purchase date of one stored product and pushes them to
 * the server. The constructor copies the product's values into bindable properties. Each of the
 * three setters re-evaluates the update command, whose CanExecute compares the edits against the
 * product. Running the update writes the edits into the product and awaits the data service, then
 * either saves the product locally or restores the snapshot.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace EvleDor
{
	public class ProductDetailsViewModel : ViewModelBase
	{
		Command _commandUpdate;
		Command _commandMoreInfo;
		DBUserProduct _product;
		DateTime _purchased;
		string _serialNumber;
		bool _hasProduct;

		public ProductDetailsViewModel (DBUserProduct product)
		{
			Product = product;
			Title = _product.Title;

			HasProduct = Product.UserHasProduct;
			SerialNumber = Product.Machine_SN;

			DateTime date;
			// An empty, null or unparseable date leaves date at DateTime.MinValue, which the rest
			// of the class treats as no date.
			DateTime.TryParse (Product.PurchaseDate, out date);
			Purchased = date;
		}

		

		public DBUserProduct Product {
			get { return _product;  }
			private set { SetProperty(ref _product, value, "Product"); }
		}

		public ICommand CommandMoreInfo {
			get { 
				// The command is created on first read and cached, so the setters can refresh this
				// same instance; until then they skip the refresh.
				return _commandMoreInfo ?? (_commandMoreInfo = new Command ((o) => {
					Uri uri;
					// A relative or malformed link leaves uri null, so the tap does nothing.
					Uri.TryCreate(Product.MoreInfo, UriKind.Absolute, out uri);
					if (uri != null)
					{
						Xamarin.Forms.Device.OpenUri(uri);
					}
				}, (o) => {
						if(string.IsNullOrEmpty(Product.MoreInfo))
							return false;
						return true;
					})); 
			}
		}

		public ICommand CommandUpdate {
			get { 
				return _commandUpdate ?? (_commandUpdate = new Command (async (o) => 
					{
						IsBusy = true;
						var old = (Product.UserHasProduct, Product.Machine_SN, Product.PurchaseDate);
						Product.UserHasProduct = HasProduct;
						Product.Machine_SN = SerialNumber;
						// MinValue is stored as null. Any other date is stored as the short date
						// in the current culture, the same text PurchasedText returns, so
						// CanExecute's comparison matches after a save.
						Product.PurchaseDate = Purchased.Equals(DateTime.MinValue) ? null : Purchased.ToString("d");

						var success = await DataService.UpdateProduct(Product);

						// The local database is written only after the server accepts the change;
						// a failed call puts the old values back, so the command stays enabled.
						if(success) {
							await DataService.DbConn.UpdateAsync(Product);
						}
						else {
							(Product.UserHasProduct, Product.Machine_SN, Product.PurchaseDate) = old;
						}
						IsBusy = false;
					}, (o) => {

						if(HasProduct != Product.UserHasProduct)
							return true;
						// A cleared date or a blank serial alone does not enable the update. Only
						// a changed owned flag, a set date whose text differs from the stored one,
						// or a new non-empty serial does.
						if(Purchased != DateTime.MinValue && Product.PurchaseDate != PurchasedText)
							return true;
						if(!string.IsNullOrEmpty(SerialNumber) && Product.Machine_SN != SerialNumber)
							return true;
						return false;
					})); 
			}
		}

		public DateTime Purchased {
			get { return _purchased;  }
			set { 

				if(SetProperty (ref _purchased, value, "Purchased")) {
					OnPropertyChanged ("PurchasedText");
					if (_commandUpdate != null) {
						_commandUpdate.ChangeCanExecute ();
					}
				}
			}
		}

		public string PurchasedText
		{
			get
			{
				if(!_purchased.Equals(DateTime.MinValue))
					return _purchased.ToString("d");
				return EvleDor.Resx.AppResources.ProductPlaceholderDate;

			}
		}

		public string SerialNumber {
			get { return _serialNumber;  }
			set { if(SetProperty(ref _serialNumber, value, "SerialNumber")) 
				{
					if (_commandUpdate != null) {
						_commandUpdate.ChangeCanExecute ();
					}
				}
			}
		}

		public bool HasProduct {
			get { return _hasProduct; }
			set {
				if(SetProperty(ref _hasProduct, value, "HasProduct"))
				{
					if (_commandUpdate != null) {
						_commandUpdate.ChangeCanExecute ();
					}
				}
			}
		}
	}
}

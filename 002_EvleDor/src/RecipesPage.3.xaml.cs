using Xamarin.Forms;
using FFImageLoading.Forms;
using Plugin.Settings;


using FormsToolkit;

using Microsoft.AppCenter.Analytics;
using System.Net.Http;

namespace EvleDor {
#pragma warning disable CS0618
    [XamlCompilation (XamlCompilationOptions.Compile)]
#pragma warning restore CS0618
    public partial class RecipesPage : CustomContentPage {
		public RecipesPage() {
			InitializeComponent();

			// Compares against the literal "Categories", so renaming that property silently stops
			// the rebuild; each change rebuilds the whole category section.
			this.PropertyChanged += (sender, e) => {
				if (e.PropertyName == "Categories") {
					LoadCategoriesUI();
				}
			};
		}
    }
}

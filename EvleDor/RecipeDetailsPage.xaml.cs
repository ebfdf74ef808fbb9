/*
 * Shows one recipe's details. A view model built from the recipe drives the ingredient, operation
 * and comment lists, and the constructor adds a scanner control plus, on non-phone idioms, a fixed
 * side column. The cached download command fetches the recipe's steps. When any come back, it
 * marks the recipe as downloaded, removes the toolbar item and broadcasts "refresh_bar".
 * OnAppearing subscribes to "machinescan" to start a scanner connection and OnDisappearing
 * unsubscribes, so the two must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvleDor.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecipeDetailsPage : CustomContentPage
    {
        private RecipeDetailsViewModel vm;
        private SolrerenControl solreren; //placed in a grid column so the gaps work properly
        ToolbarItem downloadItem;
        ToolbarItem dummyItem;

        private ScannerControl sc;

        public RecipeDetailsPage(DBRecipe recipe)
        {
            // The binding context is set before InitializeComponent, so bindings created while the
            // XAML loads already see vm.
            BindingContext = vm = new RecipeDetailsViewModel(recipe);
            InitializeComponent();

            lstIngredients.ItemTemplate = CreateIngredientTemplate();
            lstOperations.ItemTemplate = CreateRecipeStepTemplate();
            lstComments.ItemTemplate = new DataTemplate(new CommentTemplate { parentValues = new object[] { this } }.LoadDataTemplate);

            // Until the steps are downloaded, the toolbar offers the download; CommandDownload
            // removes the item once it succeeds.
            if (!vm.IsDownloaded)
            {
                downloadItem = new ToolbarItem { IconImageSource = "ic_recipe_mydownload.png", Command = CommandDownload };
                ToolbarItems.Add(downloadItem);
            }

            sc = new ScannerControl()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            grdMain.Children.Add(sc);
            // No column is set, so the scanner sits in column 0 and its three-row span lets it
            // overlay the whole content area.
            Grid.SetRowSpan(sc, 3);

            // Non-phone layout adds three columns: star-sized content (0), an 8-unit divider (1,
            // the BoxView) and a 400-unit side column (2). ColumnSpacing 0 keeps the divider as
            // the only gap between them.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                grdMain.ColumnSpacing = 0;
                grdMain.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(8)
                });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(400)
                });

                solreren = new SolrerenControl();
                grdMain.Children.Add(solreren);
                Grid.SetColumn(solreren, 2);
                Grid.SetRowSpan(solreren, 3);

                BoxView b = new BoxView();
                b.HorizontalOptions = LayoutOptions.Fill;
                b.VerticalOptions = LayoutOptions.Fill;
                b.BackgroundColor = Color.FromRgb(68, 64, 65);
                Grid.SetColumn(b, 1);
                Grid.SetRowSpan(b, 3);
                grdMain.Children.Add(b);

            }
            if (Device.OS == TargetPlatform.Android && Device.Idiom == TargetIdiom.Tablet)
            {
                if (dummyItem == null)
                    dummyItem = new ToolbarItem() { Text = "                                                                                                      " };
                // Inserting at Count appends the blank-text item after any download item.
                ToolbarItems.Insert(ToolbarItems.Count, dummyItem);
            }


            // Pages pushed on top of this one show a back button with no title.
            NavigationPage.SetBackButtonTitle(this, "");

        }


        Command _commandDownload;
        /// <summary>
        /// The command is created on first access and cached. The lambdas use the field to
        /// re-evaluate CanExecute.
        /// </summary>
        public Command CommandDownload => _commandDownload ?? (_commandDownload = new Command(
           async (o) =>
           {
               // When offline, it returns before IsBusy is set, so the command stays enabled for a
               // later retry.
               if (!Helpers.Settings.Current.IsConnected)
               {
                   await DialogHelper.AlertAsync(AppResources.MessageOfflineText, AppResources.MessageOfflineTitle, Navigation);
                   return;
               }

               vm.IsBusy = true;
               // With IsBusy true the CanExecute check returns false, blocking a second tap while
               // the fetch runs.
               _commandDownload.ChangeCanExecute();

               vm.Operations = await vm.DataService.GetRecipeSteps(vm.Recipe.Id);

               // A null or empty result leaves the download item and IsDownloaded unchanged, so
               // the user can try again.
               if (vm.Operations != null && vm.Operations.Count > 0)
               {
                   ToolbarItems.Remove(downloadItem);
                   vm.IsDownloaded = true;
                   Xamarin.Forms.MessagingCenter.Send<MessageBroadcaster>(MessageBroadcaster.Instance, "refresh_bar");

               }

               vm.IsBusy = false;
               _commandDownload.ChangeCanExecute();
           }, (o) =>
           {
               if (vm.IsBusy)
                   return false;
               else
                   return true;
           }
           )
        );


        protected override void OnAppearing()
        {
            base.OnAppearing();

            (Application.Current as App).CurrentPage = this;

            // solreren exists only on non-phone idioms, so it is null on phones.
            if (solreren != null)
                solreren.OnAppearing();         

            // Subscribing only while the page is visible means a "machinescan" message connects
            // this page's scanner only when it is on screen.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinescan", (m) =>
            {
                (sc.BindingContext as ScannerViewModel).ConnectToDeviceCommand(); //connect to machine
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (solreren != null)
                solreren.OnDisappearing();

            // This matches the OnAppearing subscription, so each reappearance registers exactly
            // one handler.
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinescan");
        }
    }
}

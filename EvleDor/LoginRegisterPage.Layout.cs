/*
 * Builds the registration page's whole layout in code: a red top strip, the app name and header, a
 * scrollable form, an "optional" note, Cancel and Register buttons, and a dimmed busy overlay.
 * Inputs, gender images, labels and buttons bind by property path to the page's binding context,
 * so values and commands flow through that context. Static helpers give every control the shared
 * font, size and translated text. The birthday and family-size rows each stack a transparent
 * picker under a bound entry whose focus event is wired here.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Button = Xamarin.Forms.Button;
using DatePicker = Xamarin.Forms.DatePicker;
using Entry = Xamarin.Forms.Entry;
using Label = Xamarin.Forms.Label;
using Picker = Xamarin.Forms.Picker;
using ScrollView = Xamarin.Forms.ScrollView;

namespace EvleDor
{
    public partial class LoginRegisterPage : ContentPage
    {
        private static readonly Color TextDarkColor = Color.FromHex("#444041");

        /// <summary>
        /// These controls are kept as fields, unlike the rest, so other members of the page can
        /// reach them after layout.
        /// </summary>
        private DatePicker pickerBDay;
        private Picker pickerFamilySize;
        private Entry txtFamilySize;
        private Entry txtLocation;

        /// <summary>
        /// Form rows run 0 to 9, and row 10 is a star row that absorbs spare height. The password
        /// error label spans rows 5 and 6, so it overlaps both password entries. The busy grid
        /// spans all six root rows and is added last, so it draws above everything.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetBinding(IsBusyProperty, "IsBusy");
            this.SetBinding(TitleProperty, "Title");
            On<iOS>().SetUseSafeArea(true);

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            rootGrid.Children.Add(new BoxView
            {
                Color = Color.FromHex("#D50032"),
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Fill
            });

            var appNameLabel = new Label
            {
                Margin = new Thickness(20, 20, 20, 6),
                FontSize = 20,
                TextColor = GetResource<Color>("TorratecRedColor"),
                Text = "Smart Cook",
                FontFamily = SegoeUiFont()
            };
            rootGrid.Children.Add(appNameLabel, 0, 1);

            var headerLabel = new Label
            {
                Margin = new Thickness(20, 0, 20, 7),
                TextColor = TextDarkColor,
                FontSize = 18,
                Text = Translate("RegistrationButtonSignIn"),
                FontFamily = SegoeUiFont()
            };
            rootGrid.Children.Add(headerLabel, 0, 2);

            var formGrid = new Grid();
            for (int row = 0; row < 10; row++)
                formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(47) });
            formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var genderGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 6),
                ColumnSpacing = 60,
                RowSpacing = 5
            };
            genderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            genderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            genderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            genderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            genderGrid.Children.Add(CreateGenderImage("ImageMale", "MaleCommand"), 0, 0);
            genderGrid.Children.Add(CreateGenderImage("ImageFemale", "FemaleCommand"), 1, 0);
            genderGrid.Children.Add(CreateGenderLabel("ColorMale", "RegistrationLabelMale"), 0, 1);
            genderGrid.Children.Add(CreateGenderLabel("ColorFemale", "RegistrationLabelFemale"), 1, 1);
            Grid.SetColumnSpan(genderGrid, 2);
            formGrid.Children.Add(genderGrid);

            formGrid.Children.Add(CreateIcon("ic_user"), 0, 1);
            formGrid.Children.Add(CreateEntry("FirstName", Keyboard.Text, "RegistrationPlaceholderFirstName"), 1, 1);

            formGrid.Children.Add(CreateEntry("LastName", Keyboard.Text, "RegistrationPlaceholderLastName"), 1, 2);

            formGrid.Children.Add(CreateIcon("ic_username"), 0, 3);
            formGrid.Children.Add(CreateEntry("NickName", Keyboard.Text, "RegistrationPlaceholderUserName"), 1, 3);

            formGrid.Children.Add(CreateIcon("ic_email"), 0, 4);
            formGrid.Children.Add(CreateEntry("Email", Keyboard.Email, "LoginPlaceholderEmail"), 1, 4);

            formGrid.Children.Add(CreateIcon("ic_password"), 0, 5);
            var passwordEntry = CreateEntry("Password", Keyboard.Text, "RegistrationPlaceholderPassword");
            passwordEntry.IsPassword = true;
            formGrid.Children.Add(passwordEntry, 1, 5);

            var passwordErrorLabel = new Label
            {
                Margin = new Thickness(0, 0, 9, 9),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Red,
                FontSize = GetResource<double>("FontSizeSmall"),
                FontFamily = SegoeUiFont()
            };
            passwordErrorLabel.SetBinding(Label.TextProperty, "TextPasswordError");
            Grid.SetRowSpan(passwordErrorLabel, 2);
            formGrid.Children.Add(passwordErrorLabel, 1, 5);

            var confirmPasswordEntry = CreateEntry("ConfirmPassword", Keyboard.Text, "RegistrationPlaceholderPasswordConfirm");
            confirmPasswordEntry.IsPassword = true;
            formGrid.Children.Add(confirmPasswordEntry, 1, 6);

            formGrid.Children.Add(CreateIcon("ic_bday"), 0, 7);
            pickerBDay = new DatePicker { Opacity = 0 };
            formGrid.Children.Add(pickerBDay, 1, 7);
            var birthdayEntry = CreateEntry("BirthdayText", Keyboard.Default, null);
            birthdayEntry.Focused += Handle_Focused;
            formGrid.Children.Add(birthdayEntry, 1, 7);

            formGrid.Children.Add(CreateIcon("ic_family"), 0, 8);
            pickerFamilySize = new Picker
            {
                Opacity = 0,
                Title = Translate("RegistrationFamilyTitle")
            };
            formGrid.Children.Add(pickerFamilySize, 1, 8);
            txtFamilySize = CreateEntry("FamilyText", Keyboard.Text, null);
            txtFamilySize.Focused += Handle_FamilySizeFocused;
            formGrid.Children.Add(txtFamilySize, 1, 8);

            formGrid.Children.Add(CreateIcon("ic_location"), 0, 9);
            txtLocation = CreateEntry("Location", Keyboard.Text, "RegistrationPlaceholderLocation");
            formGrid.Children.Add(txtLocation, 1, 9);

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                Content = formGrid
            };
            rootGrid.Children.Add(scrollView, 0, 3);

            var optionalLabel = new Label
            {
                Margin = new Thickness(0, 0, 16, 9),
                HorizontalOptions = LayoutOptions.End,
                TextColor = TextDarkColor,
                FontSize = 10,
                Text = Translate("RegistrationLabelOptional"),
                FontFamily = SegoeUiFont()
            };
            rootGrid.Children.Add(optionalLabel, 0, 4);

            var buttonsGrid = new Grid
            {
                ColumnSpacing = 6,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 5, 20, 20)
            };
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonsGrid.Children.Add(CreateButton("CancelCommand", "RegistrationButtonCancel", LayoutOptions.End), 0, 0);
            buttonsGrid.Children.Add(CreateButton("RegisterCommand", "RegistrationButtonRegister", LayoutOptions.Start), 1, 0);
            rootGrid.Children.Add(buttonsGrid, 0, 5);

            var busyGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            busyGrid.SetBinding(IsVisibleProperty, "IsBusy");
            busyGrid.Children.Add(new BoxView
            {
                Opacity = 0.3,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            busyGrid.Children.Add(new ActivityIndicator
            {
                Color = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = true
            });
            Grid.SetRowSpan(busyGrid, 6);
            rootGrid.Children.Add(busyGrid);

            Content = rootGrid;
        }

        private static CachedImage CreateGenderImage(string sourcePath, string commandPath)
        {
            var image = new CachedImage
            {
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 55,
                WidthRequest = 55
            };
            image.SetBinding(CachedImage.SourceProperty, sourcePath);

            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The recognizer takes the image's binding context, so a tap runs that context's
            // command.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            image.GestureRecognizers.Add(tapGesture);
            return image;
        }

        private static Label CreateGenderLabel(string colorPath, string textKey)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 16,
                Text = Translate(textKey),
                FontFamily = SegoeUiFont()
            };
            label.SetBinding(Label.TextColorProperty, colorPath);
            return label;
        }

        private static CachedImage CreateIcon(string source)
        {
            return new CachedImage
            {
                DownsampleToViewSize = true,
                Margin = new Thickness(18, 0, 9, 9),
                Source = ImageSource.FromFile(source),
                WidthRequest = 20,
                HeightRequest = 20,
                Aspect = Aspect.AspectFit
            };
        }

        private static Entry CreateEntry(string textPath, Keyboard keyboard, string placeholderKey)
        {
            var entry = new Entry
            {
                Margin = new Thickness(0, 0, 9, 9),
                Keyboard = keyboard,
                FontSize = GetResource<double>("FontSizeMedium"),
                FontFamily = SegoeUiFont()
            };
            entry.SetBinding(Entry.TextProperty, textPath);
            // The birthday and family entries pass null and get no placeholder, so Translate is
            // never called with null.
            if (placeholderKey != null)
                entry.Placeholder = Translate(placeholderKey);
            return entry;
        }

        private static Button CreateButton(string commandPath, string textKey, LayoutOptions horizontalOptions)
        {
            var button = new Button
            {
                TextColor = TextDarkColor,
                HorizontalOptions = horizontalOptions,
                CornerRadius = 0,
                BorderWidth = 1,
                BorderColor = Color.Black,
                WidthRequest = 150,
                HeightRequest = 45,
                BackgroundColor = Color.White,
                Text = Translate(textKey),
                FontFamily = SegoeUiFont()
            };
            // A bound command also drives IsEnabled through its CanExecute.
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        private static string Translate(string key)
        {
            // No service provider is passed to ProvideValue, and the result is cast to string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static T GetResource<T>(string key)
        {
            // A missing key throws, and so does a value of a type other than T. For example,
            // FontSizeSmall must be stored as a double.
            return (T)Application.Current.Resources[key];
        }

        private static string SegoeUiFont()
        {
            // Android uses the font-file#family form, while any other platform gets null and keeps
            // its default font.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return "Segoe UI";
                case Device.Android:
                    return "segoeui.ttf#Segoe UI";
                default:
                    return null;
            }
        }
	}
}

/*
 * Builds a scrolling list of collapsible sections, one for each item of ItemsSource. Each time
 * ItemsSource is assigned, Build throws away the sections and makes new ones. Each new section
 * points the shared Template at its item, copies the Title, ItemsSource and Details those bindings
 * produce, and lists its sub-items with the item template given to the constructor. Tapping a
 * section's header shows or hides its list, which starts hidden.
 */
using System.Collections;
using System.ComponentModel;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// A list of sections that open and close on a tap. Template is the prototype section: the
    /// bindings set on it give each section its Title, ItemsSource and Details from its item.
    /// </summary>
    public class AccordionView : ContentView
    {
        /// <summary>
        /// Only assigning a new collection rebuilds the sections; items added to or removed from
        /// the same collection are not watched here.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(AccordionView), propertyChanged: (b, o, n) => ((AccordionView)b).Build());

        readonly DataTemplate itemTemplate;
        readonly StackLayout sections = new StackLayout { Spacing = 0 };

        public AccordionView(DataTemplate itemTemplate)
        {
            this.itemTemplate = itemTemplate;
            Content = new ScrollView { Content = sections };
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Set this prototype's bindings before ItemsSource, since each section reads them when it
        /// is created and again only when its item raises PropertyChanged.
        /// </summary>
        public AccordionSectionView Template { get; } = new AccordionSectionView();

        void Build()
        {
            // Clearing first means a null source leaves an empty list rather than the previous
            // sections.
            sections.Children.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
                sections.Children.Add(new AccordionSectionView(Template, item, itemTemplate));
        }
    }

    public class AccordionSectionView : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(AccordionSectionView));
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(AccordionSectionView));
        public static readonly BindableProperty DetailsProperty = BindableProperty.Create(nameof(Details), typeof(string), typeof(AccordionSectionView));

        public AccordionSectionView()
        {
        }

        internal AccordionSectionView(AccordionSectionView template, object item, DataTemplate itemTemplate)
        {
            var list = new StackLayout { IsVisible = false, Padding = new Thickness(10, 0) };
            BindableLayout.SetItemTemplate(list, itemTemplate);
            // The list follows this section's own ItemsSource, so copying again from the template
            // also refreshes the rows.
            list.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(ItemsSource), source: this));

            var title = new Label { FontSize = 16, TextColor = Color.FromHex("#444041") };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            var details = new Label { FontSize = 12, TextColor = Color.FromRgb(157, 159, 161) };
            details.SetBinding(Label.TextProperty, new Binding(nameof(Details), source: this));
            var header = new StackLayout { Padding = new Thickness(0, 10), Spacing = 0, Children = { title, details } };
            // Each header's command flips only its own list, so several sections can be open at
            // once.
            header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => list.IsVisible = !list.IsVisible) });

            Content = new StackLayout { Spacing = 0, Children = { header, list, new BoxView { HeightRequest = 1, BackgroundColor = Color.FromRgb(206, 206, 210) } } };

            CopyFrom(template, item);
            // An item that reports changes is copied again on every change, whichever property
            // changed.
            if (item is INotifyPropertyChanged changing)
                changing.PropertyChanged += (s, e) => CopyFrom(template, item);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string Details
        {
            get => (string)GetValue(DetailsProperty);
            set => SetValue(DetailsProperty, value);
        }

        /// <summary>
        /// Lets the prototype's bindings read the item, then takes their values.
        /// </summary>
        void CopyFrom(AccordionSectionView template, object item)
        {
            // All sections share the template, so its context must be set right before its values
            // are read; afterwards it stays pointed at the last item copied.
            template.BindingContext = item;
            Title = template.Title;
            ItemsSource = template.ItemsSource;
            Details = template.Details;
        }
    }

    /// <summary>
    /// One option of a section: its name and a tick that a tap toggles.
    /// </summary>
    public class DefaultTemplate : ContentView
    {
        public DefaultTemplate()
        {
            var name = new Label { VerticalOptions = LayoutOptions.Center };
            // Binds by path to the item's Name, IsSelected and ToggleCommand; if the item lacks
            // one of these, that part is left unset.
            name.SetBinding(Label.TextProperty, "Name");
            var tick = new CheckBox { HorizontalOptions = LayoutOptions.EndAndExpand };
            tick.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { name, tick } };
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleCommand");
            row.GestureRecognizers.Add(tap);
            Content = row;
        }
    }
}

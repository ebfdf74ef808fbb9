/*
 * Builds and shows modal popup dialogs with Rg.Plugins.Popup and lets callers await the user's
 * answer. Each public method creates a fresh PopupPage and lays out a Grid of Auto rows holding a
 * title, a grey underline, a body and the buttons. It then pushes the page through the given
 * INavigation and returns the Task of a local TaskCompletionSource. Button handlers first pop the
 * page and then complete that source, so the awaited result arrives only after the popup has been
 * removed. A local closing flag, shared by one dialog's handlers, lets only the first tap act. The
 * methods keep no state between calls, so each call builds an independent dialog.
 */
using System;
using System.Threading.Tasks;
using EvleDor.Resx;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// Every method repeats the same styling values: the per-platform font family, grey 157,159,161
    /// text, a 68,64,65 background, a 300-wide grid and 90 by 45 buttons. A change to the dialog
    /// style therefore has to be made in each method.
    /// </summary>
    public static class DialogHelper
    {
        //
        // Summary:
        //     Shows a dialog with 2 buttons (OK, Cancel)
        //
        // Parameters:
        //   message:
        //     Message to display
        //
        //   title:
        //     Title of the dialog
        //
        //
        // Returns:
        //     True/False whether the user has pressed OK.
        public static async Task<bool> ShowAsync(string message, string title, INavigation navigation)
        {
            // With background taps switched off, the task in this method can only complete through
            // a button handler. A popup closed any other way would leave nothing to set the
            // result, and the caller's await would not return.
            var popupPage = new PopupPage();
            popupPage.CloseWhenBackgroundIsClicked = false;

            // Bridges the button events to the awaited return value: a Clicked handler completes
            // it with true or false, and the final await hands that value back. TrySetResult
            // ignores a second completion instead of throwing.
            var tsc = new TaskCompletionSource<bool>();
            // Set by the first tap on a button, so a later tap neither pops again nor answers.
            var closing = false;

            //title label
            var TitleLable = new Label
            {
                Text = title,
                FontSize = 21,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(24, 0),
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null)
            };
            // Row 0 of four Auto rows; each Auto row takes the height of its content.
            Grid.SetRow(TitleLable, 0);


            //title underline
            var TUnderline = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(157, 159, 161),
            };
            // No margin here, so the underline stops at the grid's 10-unit padding rather than
            // reaching the dialog's edges.
            Grid.SetRow(TUnderline, 1);

            //Lable for description
            var txtDescr = new Label
            {
                Text = message,
                FontSize = 17,
                Margin = new Thickness(24, 12),
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                TextColor = Color.FromRgb(157, 159, 161),

            };
            // Thickness(24, 12) means 24 left and right and 12 top and bottom, so the message
            // lines up with the title's 24 inset.
            Grid.SetRow(txtDescr, 2);

            // The font family is "Segoe UI" on iOS and the asset form "segoeui.ttf#Segoe UI"
            // (file#family) on Android. The third argument is null for Windows Phone, which leaves
            // the default font there.
            var btnCancel = new Button()
            {
                Text = AppResources.MessageButtonNo,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                BorderRadius = 0,
                FontSize = 14,
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                WidthRequest = 90,
                HeightRequest = 45,
            };
            // The flag is checked and set before the await, so a second tap arriving while the pop
            // is still running returns at once instead of popping a second page.
            btnCancel.Clicked += async (s, args) =>
            {
                if (closing)
                    return;
                closing = true;
                // Close the popup page.
                await navigation.PopPopupAsync();
                // Completing after the pop means the caller's code resumes with the popup already
                // gone from the popup stack.
                tsc.TrySetResult(false);
            };
            Grid.SetColumn(btnCancel, 0);

            var btnOK = new Button()
            {
                Text = AppResources.MessageButtonYes,
                FontSize = 14,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                BorderRadius = 0,
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                WidthRequest = 90,
                HeightRequest = 45,
            };
            ;

            // Same pattern as Cancel but answers true. Both handlers read and write the same
            // captured closing variable, so tapping OK after Cancel also does nothing.
            btnOK.Clicked += async (s, args) =>
            {
                if (closing)
                    return;
                closing = true;
                // Close the popup page.
                await navigation.PopPopupAsync();
                tsc.TrySetResult(true);
            };
            Grid.SetColumn(btnOK, 1);


            // The buttons sit in a horizontal StackLayout aligned to End, so they appear
            // right-aligned in the order Cancel, then OK.
            var tableLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal
            };

            tableLayout.Children.Add(btnCancel);
            tableLayout.Children.Add(btnOK);


            // Row 3 is the last of the four rows, keeping the buttons below the message.
            Grid.SetRow(tableLayout, 3);

            // The order of Children does not decide placement; the Row values attached earlier do.
            // The grid asks for a width of 300 and is centred on the page with a 20-unit margin.
            var grid = new Grid()
            {
                BackgroundColor = Color.FromRgb(68, 64, 65),
                Margin = 20,
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                Children =
            {
                TitleLable,
                txtDescr,
                tableLayout,
                TUnderline,
            },

                RowDefinitions =
            {
                new RowDefinition { Height =  new GridLength(1, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
            },
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };



            // The grid becomes the whole popup content; the page itself has no other views.
            popupPage.Content = grid;

            // Open the popup page.
            await navigation.PushPopupAsync(popupPage);

            // Pushing before awaiting the task puts the popup on screen first. The method then
            // suspends until a handler calls TrySetResult.
            return await tsc.Task;
        }

        //
        // Summary:
        //     Shows a Solreren dialog with 2 buttons (OK, Cancel) for Recipe Steps
        //
        // Parameters:
        //   message:
        //     Message to display
        //
        //   title:
        //     Title of the dialog
        //
        //   tool:
        //     Tool identificator (index)
        //
        //   toolstring:
        //     Tool to display
        //
        //   var navigation - navigation
        //
        // Returns:
        //     True/False whether the user has pressed OK button.
        public static async Task<bool> ShowRecipeStepAsync(string message, string title, int tool, string toolstring, INavigation navigation, bool iscoded=true)
        {
            // Follows the same flow as ShowAsync but with seven rows: title, underline, message, a
            // second underline, tool icon, tool text, and the buttons in row 6. Rows 3 to 5 are
            // filled only when tool is above zero. iscoded only picks the button captions: the
            // right button always answers true and the left one false.
            var popupPage = new PopupPage();
            popupPage.CloseWhenBackgroundIsClicked = false;

            var tsc = new TaskCompletionSource<bool>();
            // Set by the first tap on a button, so a later tap neither pops again nor answers.
            var closing = false;

            //title label
            var TitleLable = new Label
            {
                Text = title,
                FontSize = 21,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(24, 0),
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null)
            };
            Grid.SetRow(TitleLable, 0);


            //title underline
            var TUnderline = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(157, 159, 161),
            };
            Grid.SetRow(TUnderline, 1);

            //Lable for description
            var txtDescr = new Label
            {
                Text = message,
                FontSize = 17,
                Margin = new Thickness(12, 12),
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                TextColor = Color.FromRgb(157, 159, 161),

            };
            Grid.SetRow(txtDescr, 2);

            // This second divider is inset 24 on each side and separates the message from the tool
            // block. It is always created but added to the grid only inside the tool branch.
            var tUnderline = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(157, 159, 161),
                Margin = new Thickness(24, 0),
            };
            Grid.SetRow(tUnderline, 3);

            //btn Cancel
            var btnCancel = new Button()
            {
                Text = iscoded == true?AppResources.MessageButtonCancel:AppResources.ButtonSetTimer,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                BorderRadius = 0,
                FontSize = 14,
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                WidthRequest = 90,
                HeightRequest = 45,
            };
            // With iscoded true the left button reads MessageButtonCancel, otherwise
            // ButtonSetTimer; either way a tap answers false.
            btnCancel.Clicked += async (s, args) =>
            {
                if (closing)
                    return;
                closing = true;
                // Close the popup page.
                await navigation.PopPopupAsync();
                // False is returned for the left button whatever its caption says, so callers
                // decide from the boolean what that caption meant.
                tsc.TrySetResult(false);
            };
            Grid.SetColumn(btnCancel, 0);

            //btn OK
            var btnOK = new Button()
            {
                Text = iscoded == true?AppResources.MessageButtonOK:AppResources.SolreRenNextStep,
                FontSize = 14,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                BorderRadius = 0,
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                WidthRequest = 90,
                HeightRequest = 45,
            };
            ;

            // When iscoded is false the right button reads SolreRenNextStep instead of
            // MessageButtonOK, yet a tap still answers true.
            btnOK.Clicked += async (s, args) =>
            {
                if (closing)
                    return;
                closing = true;
                // Close the popup page.
                await navigation.PopPopupAsync();
                tsc.TrySetResult(true);
            };
            Grid.SetColumn(btnOK, 1);


            var tableLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal
            };

            tableLayout.Children.Add(btnCancel);
            tableLayout.Children.Add(btnOK);


            // Row 6 is the last of seven, so the buttons stay below tool rows 4 and 5 whether or
            // not those rows are filled.
            Grid.SetRow(tableLayout, 6);

            // The initial Children leave out tUnderline and the tool views, which are appended
            // below when tool is above zero. With tool at zero or below, rows 3 to 5 hold no
            // children.
            var grid = new Grid()
            {
                BackgroundColor = Color.FromRgb(68, 64, 65),
                Margin = 20,
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                Children =
            {
                TitleLable,
                txtDescr,
                tableLayout,
                TUnderline,
            },

                RowDefinitions =
            {
                new RowDefinition { Height =  new GridLength(1, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
            },
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };
           
            //background for tool in circle 
            if (tool > 0) 
            {
                // Adding the divider here rather than in the initializer makes it appear only
                // together with a tool.
                grid.Children.Add(tUnderline);
                // The outlined Frame gives the icon a light-edged background. Its top-only margin
                // of 12 spaces it from the divider in row 3.
                var frame = new Frame
                {
                    OutlineColor = Color.FromRgb(220, 221, 222),
                    Margin = new Thickness(0, 12, 0, 0),
                    HeightRequest = 35,
                    WidthRequest = 35,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                //tool image
                var imageTool = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 33,
                    WidthRequest = 33,
                    Aspect = Aspect.AspectFit,
                };

               

                // Maps the tool value to an image file by comparing it with Tools members cast to
                // int, plus the literal 7. A positive value that matches no case leaves Source
                // unset, so the outlined frame is shown without an icon.
                switch(tool)
                {
                    case (int)Tools.Butterfly:
                        imageTool.Source = ImageSource.FromFile("ic_butterfly.png");
                        break;
                    case (int)Tools.Steamer:
                        imageTool.Source = ImageSource.FromFile("ic_steamer.png");
                        break;
                    case (int)Tools.FilterBasket:
                        imageTool.Source = ImageSource.FromFile("ic_filter_basket.png");
                        break;
                    case (int)Tools.Spatula:
                        imageTool.Source = ImageSource.FromFile("ic_spatula.png");
                        break;
                    case (int)Tools.Kneading:
                        imageTool.Source = ImageSource.FromFile("ic_kneading_.png");
                        break;
                    case (int)Tools.MeasuringCup:
                        imageTool.Source = ImageSource.FromFile("ic_measuring_cup.png");
                        break;
                    case 7:
                        imageTool.Source = ImageSource.FromFile("ic_4knife.png");
                        break;
                }



                // The image becomes the frame's only content, centred at 33 by 33 inside the 35 by
                // 35 frame.
                frame.Content = imageTool;
                // Row 4 places the icon between the second divider and the tool text.
                Grid.SetRow(frame, 4);
                grid.Children.Add(frame);

                //adding tool string
                var txtTool = new Label
                {
                    Text = toolstring,
                    FontSize = 17,
                    Margin = new Thickness(0, 12),
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                    TextColor = Color.FromRgb(157, 159, 161),

                };

                // Row 5 puts the tool caption directly under the icon, centred, with 12 above and
                // below.
                Grid.SetRow(txtTool, 5);
                grid.Children.Add(txtTool);
            } 

            // The grid is built fully, including any tool rows, before it is assigned, so the page
            // is complete when it is pushed.
            popupPage.Content = grid;

            // Open the popup page.
            await navigation.PushPopupAsync(popupPage);

            // Suspends until a button handler completes the source; the result reflects only which
            // of the two buttons was tapped.
            return await tsc.Task;
        }

        //
        // Summary:
        //     Shows a dialog with 1 buttons (OK)
        //
        // Parameters:
        //   message:
        //     Message to display
        //
        //   title:
        //     Title of the dialog
        //
        //
        // Returns:
        //     True/False whether the user has pressed OK.
        public static async Task<bool> AlertAsync(string message, string title, INavigation navigation)
        {
            // Single-button variant. The only handler completes with true, so the returned value
            // is always true, and awaiting it simply waits until the user taps OK.
            var popupPage = new PopupPage();
            popupPage.CloseWhenBackgroundIsClicked = false;

            var tsc = new TaskCompletionSource<bool>();
            // Set by the first tap on a button, so a later tap neither pops again nor answers.
            var closing = false;

            //title label
            var TitleLable = new Label
            {
                Text = title,
                FontSize = 21,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(24, 0),
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null)
            };
            Grid.SetRow(TitleLable, 0);


            //title underline
            var TUnderline = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(157, 159, 161),
                Margin = new Thickness(-10, 0),
            };
            // The horizontal margin of -10 cancels the grid's Padding of 10, so this underline
            // runs to the dialog's edges, unlike the one in ShowAsync.
            Grid.SetRow(TUnderline, 1);

            //Textlable for description
            var txtDescr = new Label
            {
                Text = message,
                FontSize = 17,
                Margin = new Thickness(24, 12),
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                TextColor = Color.FromRgb(157, 159, 161),

            };

            //If Message to long - Wrap into Scroll
            var ScrollforLongMessage = new ScrollView { Content = (txtDescr) };

            // The ScrollView, not the label, takes row 2, because the label is the scroll view's
            // content. Only the message can scroll; the title, underline and button stay outside
            // it.
            Grid.SetRow(ScrollforLongMessage, 2);

            // There is no StackLayout here. The single button goes straight into row 3, pushed to
            // the right by End alignment and inset 12 on each side.
            var btnOK = new Button()
            {
                Text = AppResources.MessageButtonOK,
                FontSize = 14,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                Margin = new Thickness(12, 0),
                WidthRequest = 90,
                BorderRadius = 0,
                HeightRequest = 45,
                HorizontalOptions = LayoutOptions.End,
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null
                                ),
            };

            // Uses the same first-tap guard as the other dialogs, so a double tap pops the page
            // only once.
            btnOK.Clicked += async (s, args) =>
            {
                if (closing)
                    return;
                closing = true;
                // Close the popup page.
                await navigation.PopPopupAsync();
                tsc.TrySetResult(true);
            };
            Grid.SetRow(btnOK, 3);

            // The ScrollView stands in for the label in Children, since the label already belongs
            // to the scroll view.
            var grid = new Grid()
            {
                BackgroundColor = Color.FromRgb(68, 64, 65),
                Margin = 20,
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                Children =
            {
                TitleLable,
                ScrollforLongMessage,
                btnOK,
                TUnderline,
            },

                RowDefinitions =
            {
                new RowDefinition { Height =  new GridLength(1, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
            },
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };

            popupPage.Content = grid;

            // Open the popup page.
            await navigation.PushPopupAsync(popupPage);

            // Because nothing completes the source with false, the awaited value carries no choice
            // and only signals that the alert was dismissed.
            return await tsc.Task;
        }

        //
        // Summary:
        //     Shows a dialog with Input textbox and 2 buttons (OK, Cancel)
        //
        // Parameters:
        //   title:
        //     Title of the dialog
        //
        //   navigation:
        //     Needed to open and close popup
        //
        //
        // Returns:
        //     text - if ok button pressed (might be empty string as well)
        //     or null if cancel button is pressed
        public static async Task<string> InputAsync(string title, INavigation navigation)
        {
            // Returns the Editor's text on OK and null on Cancel, so a caller can tell a cancel
            // apart from an accepted empty entry.
            var popupPage = new PopupPage();
            popupPage.CloseWhenBackgroundIsClicked = false;

            var tsc = new TaskCompletionSource<string>();
            // Set by the first tap on a button, so a later tap neither pops again nor answers.
            var closing = false;

            //title label
            var TitleLable = new Label
            {
                Text = title,
                FontSize = 21,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(12, 0),
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null)
            };
            // The title is inset 12 here, matching the editor's 12 margin, instead of the 24 used
            // by the other dialogs.
            Grid.SetRow(TitleLable, 0);


            //title underline
            var TUnderline = new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(157, 159, 161),
                Margin = new Thickness(-10, 0),
            };
            // The negative margin again cancels the grid's 10-unit padding so the underline spans
            // the full dialog width.
            Grid.SetRow(TUnderline, 1);

            //Input box for the text
            var txtDescr = new Editor
            {
                FontSize = 17,
                Margin = new Thickness(12, 12),
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                HeightRequest = 125,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromRgb(157, 159, 161),

            };

            // The Editor allows multi-line input in a fixed 125-high box with a transparent
            // background, so the dark grid shows through behind the text.
            Grid.SetRow(txtDescr, 2);


            var btnCancel = new Button()
            {
                Text = AppResources.MessageButtonNo,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                BorderRadius = 0,
                FontSize = 14,
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                WidthRequest = 90,
                HeightRequest = 45,
            };
            // This Cancel handler has no Grid column set, because its position comes only from the
            // StackLayout order.
            btnCancel.Clicked += async (s, args) =>
            {
                if (closing)
                    return;
                closing = true;
                // Close the popup page.
                await navigation.PopPopupAsync();
                // Null is the cancel signal; callers should test for it before using the result as
                // text.
                tsc.TrySetResult(null);
            };

            var btnOK = new Button()
            {
                Text = AppResources.MessageButtonYes,
                FontSize = 14,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                BorderRadius = 0,
                FontFamily = Device.OnPlatform<string>("Segoe UI", "segoeui.ttf#Segoe UI", null),
                WidthRequest = 90,
                HeightRequest = 45,
            };
            ;

            btnOK.Clicked += async (s, args) =>
            {
                if (closing)
                    return;
                closing = true;
                // Close the popup page.
                await navigation.PopPopupAsync();
                // The text is read from the Editor after the pop has finished, so the value
                // returned is whatever the editor holds at that moment.
                tsc.TrySetResult(txtDescr.Text);
            };

            var tableLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal
            };

            tableLayout.Children.Add(btnCancel);
            tableLayout.Children.Add(btnOK);


            // Row 3 holds the right-aligned Cancel and OK buttons below the editor.
            Grid.SetRow(tableLayout, 3);

            var grid = new Grid()
            {
                BackgroundColor = Color.FromRgb(68, 64, 65),
                Margin = 20,
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                Children =
            {
                TitleLable,
                txtDescr,
                tableLayout,
                TUnderline,
            },

                RowDefinitions =
            {
                new RowDefinition { Height =  new GridLength(1, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)   },
            },
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };

            //If Message to long - Wrap into Scroll
            var ScrollforLongMessage = new ScrollView { Content = (grid) };

            // Here the whole grid, editor and buttons included, is wrapped in the ScrollView and
            // can scroll as one unit. AlertAsync, by contrast, wraps only its message.
            popupPage.Content = ScrollforLongMessage;

            // Open the popup page.
            await navigation.PushPopupAsync(popupPage);

            // Suspends until OK returns the editor text or Cancel returns null.
            return await tsc.Task;
        }
    }
}

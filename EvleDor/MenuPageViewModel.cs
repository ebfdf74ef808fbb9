/*
 * Drives a side menu: it keeps the selected menu index, turns taps on menu entries into navigation
 * messages, and moves the selection when other code asks for a page. All messages sent and
 * received here go through MessagingCenter, with MessageBroadcaster as the sender type and
 * MessageBroadcaster.Instance as the sender object. A tap carries its entry number as a string;
 * the command compares it with SelectedMenu and sends the matching page. Guests are sent to login
 * instead for the account, settings and propose-recipe entries, and for propose-recipe so is a
 * missing user. The blog and propose-recipe entries also open a web page, passing token and email
 * for signed-in users.
 */
using System;
using System.Windows.Input;
using EvleDor.Helpers;
using MvvmHelpers;
using Xamarin.Forms;

namespace EvleDor
{
	public class MenuPageViewModel : ViewModelBase
	{
		/// <summary>
		/// Only the select_menu_index handler sets this; the tap command reads it but never changes
		/// it.
		/// </summary>
		private int _selectedIndex;
		private Command _menuSelected;

		public MenuPageViewModel()
		{
			// IsLogoutVisible has no backing field, so raising its change here makes bindings read
			// the getter again after a login.
			MessagingCenter.Subscribe<MessageBroadcaster>(this, "loggedin", m => OnPropertyChanged("IsLogoutVisible"));
			// navigation from extern
			MessagingCenter.Subscribe<MessageBroadcaster, AppPage>(this, "select_menu_index", (b, page) => {
				// Example: AppPage.About selects index 7. AppPage values without a case, such as
				// Blog, leave the selection as it was.
				switch (page)
				{
					case AppPage.Home:
						SelectedMenu = 0;
						break;
					case AppPage.MySolreren:
						SelectedMenu = 1;
						break;
					case AppPage.Recipes:
						SelectedMenu = 2;
						break;
					case AppPage.MyProducts:
						SelectedMenu = 3;
						break;
					case AppPage.MyAccount:
						SelectedMenu = 4;
						break;
					case AppPage.Settings:
						SelectedMenu = 5;
						break;
					case AppPage.About:
						SelectedMenu = 7;
						break;
				}
			});
		}

		public int SelectedMenu
		{
			get
			{
				return _selectedIndex;
			}
			set
			{
				SetProperty(ref _selectedIndex, value);
			}
		}

		public ICommand CommandMenuSelected
		{
			get
			{
				// Built on the first get and cached, so every later get returns the same instance.
				return _menuSelected ?? (_menuSelected = new Command(o =>
				{
					// The tag comes as a string, so "4" becomes 4; a null or non-numeric parameter
					// makes int.Parse throw.
					int tag = int.Parse(o as string);
					// Tapping the entry that is already selected does nothing.
					if (tag != SelectedMenu)
					{
						switch (tag)
						{
							case 0:
								MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.Home);
								break;
							case 1:
								MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.MySolreren);
								break;
							case 2:
								MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.Recipes);
								break;
							case 3:
								MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.MyProducts);
								break;
							case 4:
								// Only a signed-in guest goes to login; with no user at all the
								// account page still opens.
								if (Settings.Current.User != null && Settings.Current.User.IsGuest)
								{
									Device.BeginInvokeOnMainThread(() =>
										{
											MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_login");
										});
								}
								else
								{
									MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.MyAccount);
								}
								break;
							case 5:
								if (Settings.Current.User != null && Settings.Current.User.IsGuest)
								{
									Device.BeginInvokeOnMainThread(() =>
										{
											MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_login");
										});
								}
								else
								{
									MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.Settings);
								}
								break;
							case 6:
								// The navigation message is sent first, whichever address is
								// opened afterwards.
								MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.Blog);
								// Guests, like no user, open the plain blog address; signed-in users are passed
								// through with token, email and UI language.
								if (Settings.Current.User == null || Settings.Current.User.IsGuest)
								{
                                    Device.OpenUri(new Uri(ComeOutDataService.BlogAddress));
								}
                                else
								{
                                    // Token and email are escaped so characters such as + or @
                                    // cannot break the query; lang is the two-letter code of the
                                    // resource culture.
                                    Device.OpenUri(new Uri(String.Concat("https://www.smartkitchen.example/authbytoken/?token=", Uri.EscapeDataString(Settings.Current.User.Token), "&username=", Uri.EscapeDataString(Settings.Current.User.Email), "&redirect=home" + "&lang=" + Resx.AppResources.Culture.TwoLetterISOLanguageName)));
								}
								break;
							case 7:
								MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.About);
								break;
                    case 8:
                        MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.Logout);
                        break;
                    case 9:
                        {
                            // Unlike entries 4 and 5, a missing user also goes to login here.
                            if (Settings.Current.User == null || Settings.Current.User.IsGuest)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_login");
                                });
                            }
                            else
                            {
                                MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.ProposeARecipe);
                                Device.OpenUri(new Uri(String.Concat("https://www.smartkitchen.example/authbytoken/?token=", Uri.EscapeDataString(Settings.Current.User.Token), "&username=", Uri.EscapeDataString(Settings.Current.User.Email), "&redirect=propose" + "&lang=" + Resx.AppResources.Culture.TwoLetterISOLanguageName)));
                            }
                            break;
                        }
						}
					}
				}, o =>
				{
					// Always true, so no menu entry is ever disabled.
					return true;
				}));
			}
		}

		public bool IsLogoutVisible
		{
			get
			{
				// True unless a guest is signed in; with no user it is still true.
				if (Settings.Current.User != null && Settings.Current.User.IsGuest)
				{
					return false;
				}

				return true;
			}
		}
	}
}

/*
 * Raises NavigationItemSelected with the selected item's index, and holds a callback for switching
 * the selected menu.
 */
using System;
using System.Runtime.CompilerServices;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace EvleDor
{
	public class NavigationView : ContentView
	{
		public void OnNavigationItemSelected(NavigationItemSelectedEventArgs e)
		{
			// The local copy keeps the null check and the call on the same handler list.
			var handler = NavigationItemSelected;
			if (handler != null) handler(this, e);
		}

		public event NavigationItemSelectedEventHandler NavigationItemSelected;

		public Action<int> SwitchSelectedMenu
		{
			get;
			set;
		}
	}

	public class NavigationItemSelectedEventArgs : EventArgs
	{
		public int Index
		{
			get;
			set;
		}
	}
}

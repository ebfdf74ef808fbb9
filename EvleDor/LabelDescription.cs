/*
 * Label subtype adding no members; usable as its own distinct type.
 */
using Xamarin.Forms;

namespace EvleDor
{
	public class LabelDescription : Label
	{
		public LabelDescription ()
		{
		}
	}
}

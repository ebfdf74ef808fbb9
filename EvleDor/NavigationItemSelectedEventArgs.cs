/*
 * Signature for handlers of a navigation item selection, receiving the sender and the selection's
 * event arguments.
 */
namespace EvleDor
{
    public delegate void NavigationItemSelectedEventHandler(object sender, NavigationItemSelectedEventArgs e);
}

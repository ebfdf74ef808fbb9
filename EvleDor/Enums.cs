/*
 * Declares shared enumerations for pages, connection states, detail tabs and gender, each with
 * explicit values.
 */
namespace EvleDor
{
    public enum AppPage
    {
        Home = 0,
        MySolreren = 1,
        Programs = 2,
        Recipes = 3,
        MyAccount = 4,
        Settings = 5,
        About = 6,
        Logout = 7,
        Login = 8,
        MyProducts = 9,
        Blog = 10,
        ProposeARecipe = 11,
    }

    /// <summary>
    /// DeviceAndroid moves through Connecting, Discovering, Connected and Disconnecting; Bonding is
    /// not assigned in that class.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected = 0,
        Bonding = 1,
        Connecting = 2,
        Connected = 3,
        Discovering = 4,
        Disconnecting = 5,
    }

    public enum DetailTab
    {
        Ingredients = 0,
        Operations = 1,
        Comments = 2,
    }

    public enum Gender
    {
        NotSpecified = 0,
        Male = 1,
        Female = 2,
    }
}

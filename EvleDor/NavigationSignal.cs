/*
 * Provides one shared NavigationSignal, created on first read of Instance; the class carries no
 * other state.
 */
namespace EvleDor;

public class NavigationSignal
{
    private static NavigationSignal _instance;
    public static NavigationSignal Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NavigationSignal();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Being private, this constructor leaves Instance as the only way to get an object.
    /// </summary>
    private NavigationSignal()
    {
    }
}

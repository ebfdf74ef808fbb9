// Stand-in for Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes: the app imports their namespaces and
// calls none of their members, so each holds only its class.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes { }
}

/*
 * Base for the view models: MvvmHelpers BaseViewModel binding support, plus three services fetched
 * from DependencyService when each instance is constructed.
 */
using MvvmHelpers;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace EvleDor
{
    public class ViewModelBase : BaseViewModel
    {
        public IDataService DataService { get; } = DependencyService.Get<IDataService>();
        public IDeviceService BleDeviceService { get; } = DependencyService.Get<IDeviceService>();

        public ISmartCookService SmartCookService { get; } = DependencyService.Get<ISmartCookService>();
    }
}

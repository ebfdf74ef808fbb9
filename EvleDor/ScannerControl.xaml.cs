/*
 * Xamarin.Forms view that takes ScannerViewModel.Instance as its binding context, keeping a
 * reference in vm.
 */
using Xamarin.Forms;

namespace EvleDor
{
    public partial class ScannerControl : ContentView
    {
        private ScannerViewModel vm;

        public ScannerControl()
        {
            InitializeComponent();
            BindingContext = vm = ScannerViewModel.Instance;
        }
    }
}

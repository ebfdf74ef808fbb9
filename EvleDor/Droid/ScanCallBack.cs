/*
 * Receives LE scan results on Lollipop and later for DeviceAndroid and adds each newly seen device
 * to its AvailableDevices on the UI thread.
 */
using System.Linq;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;
using EvleDor.Helpers;
using Plugin.CurrentActivity;
using ScanCallback = Android.Bluetooth.LE.ScanCallback;


namespace EvleDor.Droid {

	public class ScanCallBack : ScanCallback {

		DeviceAndroid _service;

		/// <summary>
		/// Failures and batch results only reach the base class; DeviceAndroid's scan flag is left
		/// unchanged here.
		/// </summary>
		public override void OnScanFailed(ScanFailure errorCode)
		{
			base.OnScanFailed(errorCode);
		}

		public ScanCallBack(DeviceAndroid service)
		{
			_service = service;

		}
				
		public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
		{
			base.OnScanResult(callbackType, result);


			CrossCurrentActivity.Current.Activity.RunOnUiThread(new System.Action(() =>
			{

				if (result.Device != null)
				{
					if (Settings.Current.DebugMode)
					{
						
					}

                    // Lookup by address keeps one entry per device however often it is reported.
                    // IsPaired records whether the device was bonded when first seen.
                    var knownDevice = _service.AvailableDevices.Where(d => d.Address == result.Device.Address).FirstOrDefault();

                    if (knownDevice == null)
                    {
                        _service.AvailableDevices.Add(new TorratecDevice { Name = result.Device.Name, Address = result.Device.Address, IsPaired = result.Device.BondState == Bond.Bonded });
                    }


				}
            }));
		}



		public override void OnBatchScanResults(System.Collections.Generic.IList<ScanResult> results)
		{
			base.OnBatchScanResults(results);
		}

	}
}

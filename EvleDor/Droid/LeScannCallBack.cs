/*
 * Receives legacy LE scan results on versions before Lollipop and adds each newly seen device to
 * DeviceAndroid's list, changing the list on the UI thread.
 */
using Android.Bluetooth;
using Android.Bluetooth.LE;
using EvleDor.Helpers;
using Plugin.CurrentActivity;
using System.Linq;
using ScanCallback = Android.Bluetooth.LE.ScanCallback;
using Xamarin.Forms;
using EvleDor.Resx;
using System;
using EvleDor;

namespace EvleDor.Droid
{
	public class LeScannCallBack : Java.Lang.Object, BluetoothAdapter.ILeScanCallback 
	{

		DeviceAndroid _service;

		/// <summary>
		/// Devices are matched by address, so repeat reports of the same device add nothing. Name
		/// and bond state come from the first report after StartScan cleared AvailableDevices.
		/// </summary>
		public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
		{
            CrossCurrentActivity.Current.Activity.RunOnUiThread(new System.Action(() =>
            {


                if (device != null)
                {
                    var knownDevice = _service.AvailableDevices.Where(d => d.Address == device.Address).FirstOrDefault();

                    if (knownDevice == null)
                    {
                        _service.AvailableDevices.Add(new TorratecDevice { Name = device.Name, Address = device.Address, IsPaired = device.BondState == Bond.Bonded });
                    }


                    if (Settings.Current.DebugMode)
                    {

                    }
                }
            }));
        }

        public LeScannCallBack(DeviceAndroid service)
        {
            _service = service;
		}
	}
}

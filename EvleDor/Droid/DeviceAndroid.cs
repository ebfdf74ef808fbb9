/*
 * Drives the Bluetooth LE link to the machine: it scans for devices that advertise one service,
 * connects over GATT, sends byte commands and decodes notifications into messages sent through
 * MessagingCenter. The constructor wires BGattCallback's delegates to this class's handlers and
 * picks the scan callback type by API level, and Init must obtain the system BluetoothManager and
 * adapter before scanning or connecting can work. Connect only starts the attempt;
 * OnConnectionStateChange, OnServicesDiscovered and OnCharacteristicChanged then advance
 * CurrentConnectionState, each posting its work to the UI thread. SendCommand writes one command
 * at a time and waits for OnCharacteristicWrite or a disconnect to finish it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Locations;
using Android.OS;
using EvleDor.Helpers;
using EvleDor.Resx;
using Java.Util;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using ScanCallback = Android.Bluetooth.LE.ScanCallback;

namespace EvleDor.Droid
{

    public class DeviceAndroid : IDeviceService
    {
        public BluetoothManager BluetoothManager;
        public BluetoothAdapter BluetoothAdapter;

        public BluetoothGatt BluetoothGatt;

        BGattCallback GattCallBack;

        /// <summary>
        /// Holds a ScanCallBack on Lollipop and later, cast back in StartScan and StopScan; on
        /// older versions it stays null and LeScannCallBack is set instead.
        /// </summary>
        public object BleScannerCallback;

        public LeScannCallBack LeScannCallBack;

        /// <summary>
        /// Service UUID used as the scan filter. It is the same string as
        /// SERVICE_SERIAL_COMMUNICATION, so scans report only devices advertising the service that
        /// SendCommand writes to.
        /// </summary>
        private string uuid = "dceb4e00-8a95-46f6-90f6-489d3ebc8cd7";

        /// <summary>
        /// Status compared in OnConnectionStateChange: a disconnect reported with this value shows
        /// the connection timeout alert before cleanup.
        /// </summary>
        private const int GattConnectionError = 133;

        /// <summary>
        /// Descriptor written with the enable-notification value in OnServicesDiscovered, so the
        /// device pushes changes of the UART characteristic to OnCharacteristicChanged.
        /// </summary>
        public static readonly Java.Util.UUID CLIENT_CHARACTERISTIC_CONFIG = Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
        public static readonly Java.Util.UUID SERVICE_SERIAL_COMMUNICATION = Java.Util.UUID.FromString("dceb4e00-8a95-46f6-90f6-489d3ebc8cd7");
        /// <summary>
        /// Used both for writes in SendCommand and for the notifications decoded in
        /// OnCharacteristicChanged.
        /// </summary>
        public static readonly Java.Util.UUID CHARACTERISTIC_UART = Java.Util.UUID.FromString("dceb4e01-8a95-46f6-90f6-489d3ebc8cd7");

        public DeviceAndroid()
        {
            _availableDevices = new ObservableCollection<TorratecDevice>();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                BleScannerCallback = new ScanCallBack(this);
            }
            else
            {
                this.LeScannCallBack = new LeScannCallBack(this);
            }

            // BGattCallback drops any event whose delegate is null, so these must be set before
            // Connect hands GattCallBack to ConnectGatt.
            GattCallBack = new BGattCallback();
            GattCallBack.ServicesDiscovered = OnServicesDiscovered;
            GattCallBack.ConnectionStateChange = OnConnectionStateChange;
            GattCallBack.CharacteristicWrite = OnCharacteristicWrite;
            GattCallBack.CharacteristicChanged = OnCharacteristicChanged;

            // Init reads the current activity, so constructing this service needs
            // CrossCurrentActivity to hold an activity.
            Init();
        }

        private bool _isScanning;

        /// <summary>
        /// StartScan sets this true before scanning, and StopScan clears it, as does StartScan when
        /// Bluetooth is off. While it is true a second StartScan is refused, and Connect stops the
        /// scan first.
        /// </summary>
        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                if (value != _isScanning)
                {
                    _isScanning = value;
                }
            }
        }

        private ObservableCollection<TorratecDevice> _availableDevices;

        public ObservableCollection<TorratecDevice> AvailableDevices
        {
            get { return _availableDevices; }
        }

        /// <summary>
        /// True once Init has obtained an adapter. It says nothing about whether Bluetooth is
        /// switched on; StartScan and Connect check the adapter state for that.
        /// </summary>
        public bool IsBluetoothAvailable
        {
            get
            {
                if (BluetoothAdapter != null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Prefers the device behind the live GATT object. With no GATT object but a state other
        /// than Disconnected, it returns the device stored in Settings; otherwise it returns null.
        /// A new TorratecDevice is built on each read.
        /// </summary>
        public TorratecDevice CurrentDevice
        {
            get
            {
                if (BluetoothGatt != null)
                {
                    return new TorratecDevice()
                    {
                        Address = BluetoothGatt.Device.Address,
                        Name = BluetoothGatt.Device.Name
                    };
                }
                else
                {
                    if (IsDeviceSelected)
                    {
                        return Settings.Current.Device;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// True in every state except Disconnected, including Connecting and Disconnecting.
        /// </summary>
        public bool IsDeviceSelected
        {
            get 
            {
                if (CurrentConnectionState != ConnectionState.Disconnected)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true only when a scan was started. Results arrive later in ScanCallBack or
        /// LeScannCallBack, which fill AvailableDevices.
        /// </summary>
        public bool StartScan()
        {
            if (!IsBluetoothAvailable || IsScanning)
                return false;

            // From API level M up to but not including S, the scan is refused with an error
            // message when the network location provider is off; an exception from the check
            // counts as off.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M && Build.VERSION.SdkInt < BuildVersionCodes.S)
            {
                LocationManager service = (LocationManager)CrossCurrentActivity.Current.Activity.GetSystemService("location");
                bool locationEnabled = false;
                try
                {
                    locationEnabled = service.IsProviderEnabled("network");
                }
                catch { }
                if (!locationEnabled)
                {
                    MessagingCenter.Send<MessageBroadcaster, string>(MessageBroadcaster.Instance, "error", AppResources.MessageLocationOff);
                    return false;
                }
            }

            // Clearing the list first lets the callbacks add each device once per scan.
            AvailableDevices.Clear();

            IsScanning = true;

            var connectedDevices = BluetoothManager.GetConnectedDevices(ProfileType.Gatt);

            foreach (var cd in connectedDevices)
            {
                if (Settings.Current.DebugMode)
                {

                }
            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                // The filter keeps only devices advertising the service UUID; low latency mode is
                // used for the scan.
                var scanfilter = new ScanFilter.Builder();
                scanfilter.SetServiceUuid(ParcelUuid.FromString(uuid));

                var scansettings = new ScanSettings.Builder();
                scansettings.SetScanMode(Android.Bluetooth.LE.ScanMode.LowLatency);

                // With Bluetooth off or turning off, the flag set above is undone and the user is
                // asked to enable Bluetooth. The caller has to start the scan again afterwards.
                if (BluetoothAdapter.State == State.Off || BluetoothAdapter.State == State.TurningOff)
                {
                    IsScanning = false;

                    var intent = new Android.Content.Intent(BluetoothAdapter.ActionRequestEnable);
                    CrossCurrentActivity.Current.Activity.StartActivity(intent);
                    return false;
                }

                if (Settings.Current.DebugMode)
                {

                }

                BluetoothAdapter.BluetoothLeScanner.StartScan(new List<ScanFilter>() { scanfilter.Build() }, scansettings.Build(), (ScanCallBack)BleScannerCallback);
            }
            else
            {
                // The legacy path needs the adapter fully On and does not prompt the user to
                // enable it.
                if (BluetoothAdapter == null || BluetoothAdapter.State != State.On)
                {
                    IsScanning = false;
                    return false;
                }

                BluetoothAdapter.StartLeScan(LeScannCallBack);

                if (Settings.Current.DebugMode)
                {

                }
            }
            return true;
        }
        /// <summary>
        /// Does nothing unless a scan is marked as running. On Lollipop and later, any exception
        /// from StopScan is swallowed, so the flag is still cleared.
        /// </summary>
        public void StopScan()
        {
            if (!IsScanning)
                return;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                try
                {
                    if (Settings.Current.DebugMode)
                    {

                    }

                    BluetoothAdapter.BluetoothLeScanner.StopScan((ScanCallBack)BleScannerCallback);

                }
                catch
                {
                }

            }
            else
            {
                if (Settings.Current.DebugMode)
                {

                }

                BluetoothAdapter.StopLeScan(LeScannCallBack);
            }

            _isScanning = false;
        }

        /// <summary>
        /// Once BluetoothManager is set, later calls return at once. If the system returns no
        /// manager or no adapter, the fields stay null and IsBluetoothAvailable reports false.
        /// </summary>
        public void Init()
        {
            if (BluetoothManager != null)
                return;

            if (BluetoothManager == null)
            {
                BluetoothManager = (BluetoothManager)CrossCurrentActivity.Current.Activity.GetSystemService("bluetooth");
                if (BluetoothManager == null)
                    return;
            }

            if (BluetoothAdapter == null)
            {
                BluetoothAdapter = BluetoothManager.Adapter;

                if (BluetoothAdapter == null)
                    return;
            }
        }

        /// <summary>
        /// Opens the system pairing request screen for the device with the pairing variant extra
        /// set to 0. NewTask is set before the current activity starts the intent.
        /// </summary>
        public void PairDevice(BluetoothDevice device)
        {

            Intent intent = new Intent(BluetoothDevice.ActionPairingRequest);

            intent.PutExtra(BluetoothDevice.ExtraDevice, device);
            intent.PutExtra(BluetoothDevice.ExtraPairingVariant, 0);

            intent.SetFlags(ActivityFlags.NewTask);

            CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        #region Reference From Xamarin

        /// <summary>
        /// Releases the GATT object and sets BluetoothGatt to null, which SendCommand and
        /// CurrentDevice test. It leaves CurrentConnectionState unchanged, so callers set
        /// Disconnected themselves.
        /// </summary>
        public void Close()
        {
            if(BluetoothGatt != null)
            {
                BluetoothGatt.Close();
                BluetoothGatt.UnregisterFromRuntime();
                BluetoothGatt.Dispose();
                BluetoothGatt = null;

                if (Settings.Current.DebugMode)
                {

                }
            }
        }

        /// <summary>
        /// Returns true once ConnectGatt has been called, not when the link is up: the state
        /// becomes Connecting here, and the later steps happen in the GATT callbacks. It returns
        /// false when Bluetooth is off (after asking to enable it), when it is not fully On, when
        /// any state other than Disconnected is active, when the address is already GATT-connected
        /// in the system, or when no remote device is returned.
        /// </summary>
        public async Task<bool> Connect(string address)
        {
            if(BluetoothAdapter.State == State.Off || BluetoothAdapter.State == State.TurningOff)
            {
                var intent = new Android.Content.Intent(BluetoothAdapter.ActionRequestEnable);
                CrossCurrentActivity.Current.Activity.StartActivity(intent);

                return false;
            }

            if (BluetoothAdapter.State != State.On)
                return false;

            if (CurrentConnectionState != ConnectionState.Disconnected)
                return false;

            // A running scan is stopped and classic discovery is cancelled before connecting.
            if (IsScanning)
                StopScan();

            BluetoothAdapter.CancelDiscovery();

            BluetoothDevice device = null;

            // An address already in the system's list of GATT-connected devices makes the call
            // return false.
            var devices = BluetoothManager.GetConnectedDevices(Android.Bluetooth.ProfileType.Gatt);

            if(devices != null)
            {
                device = devices.Where(d => d.Address == address).FirstOrDefault();

                if(device != null)
                {
                    if (Settings.Current.DebugMode)
                    {

                    }

                    return false;
                }
            }
            
            device = BluetoothAdapter.GetRemoteDevice(address);

            if (device == null)
            {
                if (Settings.Current.DebugMode)
                {

                }
                return false;
            }

            if (Settings.Current.DebugMode)
            {

            }

            if (device != null)
            {
                CurrentConnectionState = ConnectionState.Connecting;

                if (Settings.Current.DebugMode)
                {

                }

                // autoConnect is false, so this is a direct attempt. The returned GATT object is
                // kept for the callbacks, SendCommand and Disconnect.
                BluetoothGatt = device.ConnectGatt(CrossCurrentActivity.Current.Activity, false, GattCallBack);

                return true;
            }

            return false;
        }
        /// <summary>
        /// From Discovering or Connected, asks the stack to disconnect and leaves cleanup to
        /// OnConnectionStateChange. In any other state, such as Connecting, it closes the GATT
        /// object and sets Disconnected at once. With no GATT object it does nothing.
        /// </summary>
        public void Disconnect()
        {
            if(BluetoothGatt != null)
            {
                if(CurrentConnectionState == ConnectionState.Discovering || CurrentConnectionState == ConnectionState.Connected)
                {
                    CurrentConnectionState = ConnectionState.Disconnecting;

                    BluetoothGatt.Disconnect();

                    if (Settings.Current.DebugMode)
                    {

                    }
                }
                else
                {
                    Close();
                    CurrentConnectionState = ConnectionState.Disconnected;
                }
            }
        }

        private ConnectionState _currentConnectionState;

        /// <summary>
        /// Each real change posts a "connection" message with no payload on the main thread, so
        /// subscribers read the new value from this property. Setting the same value sends nothing.
        /// </summary>
        public ConnectionState CurrentConnectionState
        {
            get
            {
                return _currentConnectionState;
            }

            set
            {
                if (value != _currentConnectionState)
                {
                    _currentConnectionState = value;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<MessageBroadcaster>(MessageBroadcaster.Instance, "connection");
                    });
                }
            }
        }

        /// <summary>
        /// Pending result of the write in progress, null when no write is waiting. SendCommand sets
        /// and clears it; OnCharacteristicWrite completes it, or a disconnect completes it with
        /// false.
        /// </summary>
        public TaskCompletionSource<bool> _sendCompletition;

        /// <summary>
        /// Lets one SendCommand at a time past the wait. Later callers wait until the previous
        /// write has finished and cleared _sendCompletition.
        /// </summary>
        SemaphoreSlim semaphore = new SemaphoreSlim(1,1);
        /// <summary>
        /// Writes value to the UART characteristic and returns true only for a successful write
        /// callback. It returns false for a missing GATT object, service or characteristic, for a
        /// refused write, or for a disconnect while waiting. Every return inside the try still
        /// releases the semaphore in finally.
        /// </summary>
        public async Task<bool> SendCommand(byte[] value)
        {
            var isSuccess = false;

            if (BluetoothGatt == null)
                return false;

            await semaphore.WaitAsync();

            try
            {
                // Non-null here only if an earlier send never reached the line that clears it; the
                // call then returns false instead of replacing that source.
                if (_sendCompletition != null) 
                    return false;

                // Checked again because the GATT object can be closed while this call waited on
                // the semaphore.
                if (BluetoothGatt == null)
                    return false;

                var service = BluetoothGatt.GetService(SERVICE_SERIAL_COMMUNICATION);

                if (service == null)
                    return false;

                var characteristic = service.GetCharacteristic(CHARACTERISTIC_UART);

                if (characteristic == null)
                    return false;

                characteristic.SetValue(value);

                _sendCompletition = new TaskCompletionSource<bool>();
                                                                     
                // A write the stack refuses gets no callback, so it fails here.
                if (!BluetoothGatt.WriteCharacteristic(characteristic))
                    _sendCompletition.TrySetResult(false);

                // Completed by OnCharacteristicWrite, by a refused write, or with false by a
                // disconnect.
                isSuccess = await _sendCompletition.Task;

                // Builds a hyphen-joined list of the bytes for debug output; for value {7, 0} it
                // yields "7-0-".
                var builder = new System.Text.StringBuilder();

                for (int i = 0; i < value.Length; i++)
                {
                    builder.Append(value[i] + "-");
                }

                if (builder.Length > 0)
                {
                    if (Settings.Current.DebugMode)
                    {

                    }
                }

                if (Settings.Current.DebugMode)
                {

                }

                // Cleared before the semaphore is released, so the next sender does not see this
                // source as still pending.
                _sendCompletition = null;
            }
            finally 
            {
                semaphore.Release();
            }
            return isSuccess;
        }

        /// <summary>
        /// Hands the work to the UI thread. Connected starts service discovery. Disconnected fails
        /// any pending send, closes the GATT object and sets Disconnected.
        /// </summary>
        public void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            if (Settings.Current.DebugMode)
            {

            }

            CrossCurrentActivity.Current.Activity.RunOnUiThread(async () =>
            {
                if (newState == ProfileState.Connected)
                {
                    // A Connected callback that arrives after Close has nulled the GATT object is
                    // ignored.
                    if (BluetoothGatt != null)
                    {
                        CurrentConnectionState = ConnectionState.Discovering;

                        if (Settings.Current.DebugMode)
                        {

                        }

                        BluetoothGatt.DiscoverServices();
                    }
                }

                if (newState == ProfileState.Disconnected)
                {
                    // The alert is awaited, so failing the pending send, Close and the state
                    // change run only after it completes.
                    if ((int)status == GattConnectionError)
                    {
                        await DialogHelper.AlertAsync(AppResources.TextConnectionTimeout, AppResources.TitleConnectionTimeout_, (Xamarin.Forms.Application.Current as App).CurrentPage.Navigation);
                    }

                    if (_sendCompletition != null)
                    {
                        _sendCompletition.TrySetResult(false);
                    }

                    Close();

                    CurrentConnectionState = ConnectionState.Disconnected;
                }
            });
        }

        /// <summary>
        /// On success, turns on notifications for the UART characteristic both locally and by
        /// writing the configuration descriptor; the state stays Discovering until the first
        /// notification. A failed discovery disconnects, and a missing service or characteristic
        /// leaves the link as it is.
        /// </summary>
        public void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            if (Settings.Current.DebugMode)
            {

            }

            CrossCurrentActivity.Current.Activity.RunOnUiThread(new Action(() =>
            {
                if (status == GattStatus.Success)
                {
                    var service = gatt.GetService(SERVICE_SERIAL_COMMUNICATION);
                    if (service != null)
                    {
                        var characteristic = service.GetCharacteristic(CHARACTERISTIC_UART);
                        if (characteristic != null)
                        {
                            // SetCharacteristicNotification only enables delivery on this side;
                            // the descriptor write asks the device to send the notifications.
                            if (gatt.SetCharacteristicNotification(characteristic, true))
                            {
                                var descriptor = characteristic.GetDescriptor(CLIENT_CHARACTERISTIC_CONFIG);
                                descriptor.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());

                                bool isSuccess = gatt.WriteDescriptor(descriptor);

                                if (Settings.Current.DebugMode)
                                {

                                }
                            }
                        }
                    }
                }
                else
                {
                    Disconnect();
                }
            }));
        }

        /// <summary>
        /// Completes the pending send with true for Success and false for any other status. A write
        /// callback with no pending send is ignored.
        /// </summary>
        public void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            if (Settings.Current.DebugMode)
            {

            }

            CrossCurrentActivity.Current.Activity.RunOnUiThread(new Action(() =>
            {
                if (_sendCompletition != null)
                {
                    if (status == GattStatus.Success)
                    {
                        _sendCompletition.TrySetResult(true);
                    }
                    else
                    {
                        _sendCompletition.TrySetResult(false);
                    }
                }
            }));
        }

        /// <summary>
        /// Decodes each notification on the UI thread. An 11-byte message starting with 2 becomes a
        /// DeviceFrame sent as "machineupdate". A 2-byte message 1, 0 is answered with command 7, 0
        /// and sent as "program_ended". A 2-byte message starting with 137 sends its second byte as
        /// "machineterror".
        /// </summary>
        public void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            if (Settings.Current.DebugMode)
            {

            }

            CrossCurrentActivity.Current.Activity.RunOnUiThread(async () =>
            {
                var response = characteristic.GetValue();

                // This is the only place the state becomes Connected, so after discovery the link
                // counts as connected only once the device sends data.
                CurrentConnectionState = ConnectionState.Connected;

                var builder = new System.Text.StringBuilder();

                for (int i = 0; i < response.Length; i++)
                {
                    builder.Append(response[i] + "-");
                }

                if (builder.Length > 0)
                {
                    if (Settings.Current.DebugMode)
                    {

                    }
                }

                if (response != null)
                {
                    bool isResponseValid = response.Length == 11 && response[0] == 02;
                    if (isResponseValid)
                    {
                        var frame = new DeviceFrame();

                        // Bytes 1 to 3 are hours, minutes and seconds: bytes 1, 30, 5 give a Time
                        // of 1:30:05. Bytes 4 to 8 map one to one onto the other fields, and bytes
                        // 9 and 10 are not read here.
                        frame.Time = TimeSpan.FromHours(response[1]).Add(TimeSpan.FromMinutes(response[2])).Add(TimeSpan.FromSeconds(response[3]));
                        frame.Speed = response[4];
                        frame.Temperature = response[5];
                        frame.Power = response[6];
                        frame.Program = response[7];
                        frame.Status = (MachineStatus)response[8];

                        MessagingCenter.Send<MessageBroadcaster, DeviceFrame>(MessageBroadcaster.Instance, "machineupdate", frame);

                        // A frame reporting Standby is answered by sending command 7, 0; the
                        // result of that send is not checked.
                        if (frame.Status == MachineStatus.Standby)
                        {
                            //we should execute the recover here
                            //send again 
                            var result = await SendCommand(new byte[] { 7, 0});
                        }
                    }

                    // Both two-byte checks need length 2 and different first bytes, so they can't
                    // match an 11-byte frame, and at most one of the three cases applies per
                    // notification.
                    var isErrorStopped = response.Length == 2 && response[0] == 137;
                    var isProgramEnded = response.Length == 2 && response[0] == 01 && response[1] == 00;

                    if (isProgramEnded)
                    {
                        // Command 7, 0 is sent and awaited before "program_ended" is sent.
                        var result = await SendCommand(new byte[] { 7, 0 });

                        MessagingCenter.Send<MessageBroadcaster>(MessageBroadcaster.Instance, "program_ended");
                        return;
                    }

                    if(isErrorStopped)
                    {
                        MessagingCenter.Send<MessageBroadcaster, int>(MessageBroadcaster.Instance, "machineterror", response[1]);
                        return;
                    }
                }
            });
        }
        #endregion
    }
}

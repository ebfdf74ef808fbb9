// Stand-in for Mono.Android's Android.Bluetooth and Android.Bluetooth.LE namespaces: the members the app names. The
// objects the system hands out are the simulated ones of SimulatedMachine.cs.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Java.Util;

namespace Android.Bluetooth
{
    public enum State { Off = 10, TurningOn = 11, On = 12, TurningOff = 13 }
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }
    public enum ProfileType { Gatt = 7 }
    public enum GattStatus { Success = 0, Failure = 257 }
    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

    public class BluetoothManager : Java.Lang.Object
    {
        /// <summary>
        /// This base class gives no adapter; on Android the manager gives the device's adapter, or
        /// null where it has none.
        /// </summary>
        public virtual BluetoothAdapter Adapter => null;

        public virtual IList<BluetoothDevice> GetConnectedDevices(ProfileType profile) => new List<BluetoothDevice>();
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        public interface ILeScanCallback
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }

        /// <summary>
        /// Like the other members of this base class, this does nothing and reports off, false or
        /// null whatever the radio does, unlike Android, where these reflect and act on the
        /// device's radio.
        /// </summary>
        public virtual State State => State.Off;

        public virtual LE.BluetoothLeScanner BluetoothLeScanner => null;

        public virtual bool StartLeScan(ILeScanCallback callback) => false;

        public virtual void StopLeScan(ILeScanCallback callback) { }

        public virtual bool CancelDiscovery() => true;

        public virtual BluetoothDevice GetRemoteDevice(string address) => null;
    }

    public class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionPairingRequest = "android.bluetooth.device.action.PAIRING_REQUEST";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraPairingVariant = "android.bluetooth.device.extra.PAIRING_VARIANT";

        public virtual string Address { get; protected set; }

        public virtual string Name { get; protected set; }

        public virtual Bond BondState { get; protected set; } = Bond.None;

        public virtual BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback) => null;
    }

    public class BluetoothGatt : Java.Lang.Object
    {
        public virtual BluetoothDevice Device { get; protected set; }

        public virtual void Close() { }

        public virtual void Disconnect() { }

        public virtual bool DiscoverServices() => false;

        public virtual BluetoothGattService GetService(UUID uuid) => null;

        public virtual bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => false;

        public virtual bool WriteDescriptor(BluetoothGattDescriptor descriptor) => false;

        public virtual bool WriteCharacteristic(BluetoothGattCharacteristic characteristic) => false;
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        public BluetoothGattService(UUID uuid) { Uuid = uuid; }

        public UUID Uuid { get; }

        public List<BluetoothGattCharacteristic> Characteristics { get; } = new List<BluetoothGattCharacteristic>();

        public virtual BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => Characteristics.Find(c => c.Uuid.Equals(uuid));
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        byte[] value = new byte[0];

        public BluetoothGattCharacteristic(UUID uuid) { Uuid = uuid; }

        public UUID Uuid { get; }

        public List<BluetoothGattDescriptor> Descriptors { get; } = new List<BluetoothGattDescriptor>();

        /// <summary>
        /// A null value is stored as an empty array, and the value starts empty, so GetValue never
        /// gives null here; Android gives null before any value is set and after a null one.
        /// </summary>
        public virtual bool SetValue(byte[] value) { this.value = value ?? new byte[0]; return true; }

        public virtual byte[] GetValue() => value;

        public virtual BluetoothGattDescriptor GetDescriptor(UUID uuid) => Descriptors.Find(d => d.Uuid.Equals(uuid));
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static IList<byte> EnableNotificationValue => new byte[] { 0x01, 0x00 };

        public BluetoothGattDescriptor(UUID uuid) { Uuid = uuid; }

        public UUID Uuid { get; }

        public byte[] Value { get; private set; }

        public virtual bool SetValue(byte[] value) { Value = value; return true; }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanMode { LowPower = 0, Balanced = 1, LowLatency = 2 }
    public enum ScanFailure { AlreadyStarted = 1, ApplicationRegistrationFailed = 2, InternalError = 3, FeatureUnsupported = 4 }
    public enum ScanCallbackType { AllMatches = 1, FirstMatch = 2, MatchLost = 4 }

    public sealed class ScanFilter : Java.Lang.Object
    {
        public ParcelUuid ServiceUuid { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            ParcelUuid serviceUuid;

            public Builder SetServiceUuid(ParcelUuid uuid) { serviceUuid = uuid; return this; }

            public ScanFilter Build() => new ScanFilter { ServiceUuid = serviceUuid };
        }
    }

    /// <summary>The simulated scanner reports at one rate whatever the mode.</summary>
    public sealed class ScanSettings : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetScanMode(ScanMode scanMode) => this;

            public ScanSettings Build() => new ScanSettings();
        }
    }

    public class ScanResult : Java.Lang.Object
    {
        public ScanResult(BluetoothDevice device) { Device = device; }

        public BluetoothDevice Device { get; }
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanFailed(ScanFailure errorCode) { }

        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }

        public virtual void OnBatchScanResults(IList<ScanResult> results) { }
    }

    public class BluetoothLeScanner : Java.Lang.Object
    {
        public virtual void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback) { }

        public virtual void StopScan(ScanCallback callback) { }
    }
}

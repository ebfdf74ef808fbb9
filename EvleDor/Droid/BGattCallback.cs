/*
 * Forwards Android GATT client callbacks to delegates that can be assigned from outside.
 * DeviceAndroid sets all four delegates in its constructor and passes this object to ConnectGatt.
 */
using System;
using Android.Bluetooth;

namespace EvleDor.Droid
{

    /// <summary>
    /// Each override calls its delegate only when one is set; an event whose delegate is null is
    /// dropped without error.
    /// </summary>
    public class BGattCallback : BluetoothGattCallback
    {
        public Action<BluetoothGatt, GattStatus, ProfileState> ConnectionStateChange { get; set; }
        public Action<BluetoothGatt, GattStatus> ServicesDiscovered { get; set; }

        public Action<BluetoothGatt, BluetoothGattCharacteristic, GattStatus> CharacteristicWrite { get; set; }
        public Action<BluetoothGatt, BluetoothGattCharacteristic> CharacteristicChanged { get; set; }

        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            if (ConnectionStateChange != null)
            {
                ConnectionStateChange(gatt, status, newState);
            }
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            if (ServicesDiscovered != null)
            {
                ServicesDiscovered(gatt, status);
            }
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            if (CharacteristicWrite != null)
            {
                CharacteristicWrite(gatt, characteristic, status);
            }
        }

        /// <summary>
        /// Passes the characteristic itself, so the handler reads the notified bytes from it with
        /// GetValue.
        /// </summary>
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            if (CharacteristicChanged != null)
            {
                CharacteristicChanged(gatt, characteristic);
            }
        }
    }
}

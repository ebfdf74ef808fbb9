// Stand-in for the kitchen machine and the phone's Bluetooth stack: an adapter, an LE scanner filtered on the
// advertised service, and GATT whose callbacks come on a binder thread after the call returns, as on Android.
// The machine answers every write, keeps program, speed, temperature, power, timer and status from the commands,
// sends an 11-byte status frame once notifications are on, after each command and every second while running,
// counts its timer down while running and sends the program-ended frame at zero. Choosing a program loads that
// program's preset speed, temperature, power and timer, and a stop command drops program, speed, temperature and
// power (the timer stays), as the app expects of the machine. An error stops it: the error frame, then a status frame.
// A test can have the stack refuse writes (WritesToRefuse), as Android does while another GATT operation is pending.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Bluetooth.LE;
using Android.Content;
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class SimulatedMachine
    {
        public const string ServiceUuid = "dceb4e00-8a95-46f6-90f6-489d3ebc8cd7";
        const string UartUuid = "dceb4e01-8a95-46f6-90f6-489d3ebc8cd7";
        const string ClientConfigUuid = "00002902-0000-1000-8000-00805f9b34fb";

        public static SimulatedMachine Current { get; } = new SimulatedMachine();

        /// <summary>The presets of programs 1 to 19: speed, temperature, power and timer in seconds.</summary>
        static readonly (byte Speed, byte Temperature, byte Power, int Seconds)[] Presets =
        {
            (10, 0, 0, 30), (2, 0, 0, 1200), (10, 0, 0, 1800), (5, 0, 0, 60), (0, 105, 10, 1200), (2, 100, 10, 1800),
            (3, 0, 0, 180), (1, 120, 10, 300), (0, 0, 0, 10800), (0, 0, 0, 3600), (0, 0, 0, 1800), (0, 0, 0, 1800),
            (0, 0, 0, 19800), (0, 0, 0, 3600), (0, 0, 0, 3600), (0, 0, 0, 3600), (0, 0, 0, 3600), (0, 0, 0, 3600), (10, 60, 6, 300),
        };

        readonly object gate = new object();
        readonly Timer clock;
        SimulatedGatt connection;
        bool notifying;

        SimulatedMachine()
        {
            Manager = new SimulatedManager(this);
            Device = new SimulatedDevice(this, "AA:BB:CC:DD:EE:01", "EvleDor-Sim");
            clock = new Timer(_ => Tick(), null, 1000, 1000);
        }

        internal BluetoothManager Manager { get; }
        internal SimulatedDevice Device { get; }

        public string Address => Device.Address;
        public State AdapterState { get; set; } = State.On;
        public bool IsConnected { get { lock (gate) return connection != null; } }

        public byte Program { get; private set; }
        public byte Speed { get; private set; }
        public byte Temperature { get; private set; }
        public byte Power { get; private set; }
        public TimeSpan Timer { get; private set; }
        /// <summary>0 Stop, 1 Run, 2 Pause, 3 Standby, 4 TimerMode.</summary>
        public byte Status { get; private set; }
        /// <summary>How many of the next writes the stack refuses, as with another GATT operation pending.</summary>
        public int WritesToRefuse { get; set; }

        /// <summary>Every command written by the app, oldest first.</summary>
        public List<byte[]> Commands { get; } = new List<byte[]>();

        /// <summary>Stops the machine on an error and reports the error code, then that it stopped.</summary>
        public void RaiseError(byte code)
        {
            lock (gate)
            {
                Status = 0;
                Notify(new byte[] { 137, code });
                Notify(StatusFrame());
            }
        }

        /// <summary>Switches the machine off: it drops the link and forgets its settings.</summary>
        public void Reset()
        {
            SimulatedGatt link;
            lock (gate)
            {
                link = connection;
                connection = null;
                notifying = false;
                Program = Speed = Temperature = Power = Status = 0;
                Timer = TimeSpan.Zero;
                WritesToRefuse = 0;
                Commands.Clear();
            }
            if (link != null)
                Binder.Post(() => link.Callback.OnConnectionStateChange(link, GattStatus.Success, ProfileState.Disconnected));
        }

        internal void Connect(SimulatedGatt gatt)
        {
            lock (gate)
            {
                connection = gatt;
                notifying = false;
            }
        }

        internal void Disconnect(SimulatedGatt gatt)
        {
            lock (gate)
            {
                if (connection == gatt)
                {
                    connection = null;
                    notifying = false;
                }
            }
        }

        internal void EnableNotifications(SimulatedGatt gatt)
        {
            lock (gate)
            {
                if (connection != gatt)
                    return;
                notifying = true;
                Notify(StatusFrame());
            }
        }

        internal void Write(SimulatedGatt gatt, byte[] command)
        {
            lock (gate)
            {
                var ok = connection == gatt && command.Length >= 2 && Apply(command);
                Binder.Post(() => gatt.Callback.OnCharacteristicWrite(gatt, gatt.Uart, ok ? GattStatus.Success : GattStatus.Failure));
                if (ok)
                    Notify(StatusFrame());
            }
        }

        bool Apply(byte[] c)
        {
            Commands.Add(c);
            switch (c[0])
            {
                case 1: Program = Speed = Temperature = Power = Status = 0; Timer = TimeSpan.Zero; return true;
                case 3: if (c.Length < 4) return false; Timer = new TimeSpan(c[1], c[2], c[3]); return true;
                case 4: Speed = c[1]; return true;
                case 5: Temperature = c[1]; return true;
                case 6: Power = c[1]; return true;
                case 7:
                    if (c[1] > 2) return false;
                    Status = c[1];
                    if (Status == 0)
                        Program = Speed = Temperature = Power = 0;
                    return true;
                case 8:
                    if (c[1] > 19) return false;
                    Program = c[1];
                    if (Program > 0)
                    {
                        var preset = Presets[Program - 1];
                        (Speed, Temperature, Power, Timer) = (preset.Speed, preset.Temperature, preset.Power, TimeSpan.FromSeconds(preset.Seconds));
                    }
                    return true;
                default: return false;
            }
        }

        void Tick()
        {
            lock (gate)
            {
                if (Status != 1)
                    return;
                if (Timer > TimeSpan.Zero)
                {
                    Timer -= TimeSpan.FromSeconds(1);
                    if (Timer == TimeSpan.Zero)
                    {
                        Status = 0;
                        Notify(new byte[] { 1, 0 });
                        return;
                    }
                }
                Notify(StatusFrame());
            }
        }

        byte[] StatusFrame() => new byte[] { 2, (byte)Math.Min(Timer.Hours, 255), (byte)Timer.Minutes, (byte)Timer.Seconds, Speed, Temperature, Power, Program, Status, 0, 0 };

        /// <summary>Each notification carries its own characteristic object, so none is overwritten before the app reads it.</summary>
        void Notify(byte[] value)
        {
            var gatt = connection;
            if (gatt == null || !notifying)
                return;
            var characteristic = new BluetoothGattCharacteristic(UUID.FromString(UartUuid));
            characteristic.SetValue(value);
            Binder.Post(() => gatt.Callback.OnCharacteristicChanged(gatt, characteristic));
        }

        internal static BluetoothGattService CreateService()
        {
            var uart = new BluetoothGattCharacteristic(UUID.FromString(UartUuid));
            uart.Descriptors.Add(new BluetoothGattDescriptor(UUID.FromString(ClientConfigUuid)));
            var service = new BluetoothGattService(UUID.FromString(ServiceUuid));
            service.Characteristics.Add(uart);
            return service;
        }

        internal static bool IsClientConfig(BluetoothGattDescriptor descriptor) => descriptor.Uuid.Equals(UUID.FromString(ClientConfigUuid));
    }

    /// <summary>
    /// The binder thread: system callbacks run here one at a time, after the call that caused
    /// them returned, in the order of their due times (and of posting, for equal ones).
    /// </summary>
    static class Binder
    {
        static readonly PriorityQueue<Action, (DateTime Due, long Order)> queue = new PriorityQueue<Action, (DateTime, long)>();
        static long posted;

        static Binder()
        {
            new Thread(Run) { IsBackground = true, Name = "binder" }.Start();
        }

        public static void Post(Action action, int delayMillis = 20)
        {
            lock (queue)
            {
                queue.Enqueue(action, (DateTime.UtcNow.AddMilliseconds(delayMillis), posted++));
                Monitor.Pulse(queue);
            }
        }

        static void Run()
        {
            while (true)
            {
                Action next;
                lock (queue)
                {
                    while (true)
                    {
                        if (queue.TryPeek(out next, out var key))
                        {
                            var wait = key.Due - DateTime.UtcNow;
                            if (wait <= TimeSpan.Zero)
                            {
                                queue.Dequeue();
                                break;
                            }
                            Monitor.Wait(queue, wait);
                        }
                        else
                        {
                            Monitor.Wait(queue);
                        }
                    }
                }
                try { next(); }
                catch (Exception e) { Console.Error.WriteLine("Uncaught exception on a binder thread: " + e); }
            }
        }
    }

    sealed class SimulatedManager : BluetoothManager
    {
        readonly SimulatedMachine machine;
        readonly SimulatedAdapter adapter;

        public SimulatedManager(SimulatedMachine machine)
        {
            this.machine = machine;
            adapter = new SimulatedAdapter(machine);
        }

        public override BluetoothAdapter Adapter => adapter;

        /// <summary>
        /// The profile argument is ignored here, while Android's getConnectedDevices throws for any
        /// profile other than GATT or GATT_SERVER.
        /// </summary>
        public override IList<BluetoothDevice> GetConnectedDevices(ProfileType profile) =>
            machine.IsConnected ? new List<BluetoothDevice> { machine.Device } : new List<BluetoothDevice>();
    }

    sealed class SimulatedAdapter : BluetoothAdapter
    {
        readonly SimulatedMachine machine;
        readonly SimulatedScanner scanner;

        public SimulatedAdapter(SimulatedMachine machine)
        {
            this.machine = machine;
            scanner = new SimulatedScanner(machine);
        }

        public override State State => machine.AdapterState;

        public override BluetoothLeScanner BluetoothLeScanner => State == State.On ? scanner : null;

        public override bool StartLeScan(ILeScanCallback callback)
        {
            if (State != State.On)
                return false;
            // The result carries an empty scan record, whereas Android passes the bytes of the
            // advertisement that was received.
            Binder.Post(() => callback.OnLeScan(machine.Device, -50, new byte[0]), 200);
            return true;
        }

        /// <summary>Any other address is a device out of reach: its connection times out.</summary>
        public override BluetoothDevice GetRemoteDevice(string address) =>
            address == machine.Address ? machine.Device : new SimulatedDevice(null, address, null);
    }

    sealed class SimulatedScanner : BluetoothLeScanner
    {
        readonly SimulatedMachine machine;
        readonly HashSet<ScanCallback> running = new HashSet<ScanCallback>();

        public SimulatedScanner(SimulatedMachine machine) { this.machine = machine; }

        public override void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
            var advertised = Java.Util.UUID.FromString(SimulatedMachine.ServiceUuid);
            if (filters != null && filters.Count > 0 && !filters.Any(f => f.ServiceUuid == null || f.ServiceUuid.Uuid.Equals(advertised)))
                return;
            lock (running) running.Add(callback);
            Report(callback, 200);
        }

        /// <summary>The machine advertises every second; each advert is reported until the scan stops.</summary>
        void Report(ScanCallback callback, int delay)
        {
            Binder.Post(() =>
            {
                lock (running)
                    if (!running.Contains(callback))
                        return;
                callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(machine.Device));
                Report(callback, 1000);
            }, delay);
        }

        public override void StopScan(ScanCallback callback)
        {
            lock (running) running.Remove(callback);
        }
    }

    sealed class SimulatedDevice : BluetoothDevice
    {
        readonly SimulatedMachine machine;

        public SimulatedDevice(SimulatedMachine machine, string address, string name)
        {
            this.machine = machine;
            Address = address;
            Name = name;
        }

        /// <summary>
        /// The autoConnect argument is ignored, so an unreachable device fails after one second
        /// either way; on Android, true makes the connection wait for the device to come into range
        /// with no timeout.
        /// </summary>
        public override BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new SimulatedGatt(machine, this, callback);
            if (machine != null && machine.AdapterState == State.On)
            {
                machine.Connect(gatt);
                Binder.Post(() => callback.OnConnectionStateChange(gatt, GattStatus.Success, ProfileState.Connected));
            }
            else
            {
                // GATT_ERROR (133) with Disconnected is how Android reports a connection timeout.
                Binder.Post(() => callback.OnConnectionStateChange(gatt, (GattStatus)133, ProfileState.Disconnected), 1000);
            }
            return gatt;
        }
    }

    sealed class SimulatedGatt : BluetoothGatt
    {
        readonly SimulatedMachine machine;
        readonly BluetoothGattService service = SimulatedMachine.CreateService();

        public SimulatedGatt(SimulatedMachine machine, BluetoothDevice device, BluetoothGattCallback callback)
        {
            this.machine = machine;
            Device = device;
            Callback = callback;
        }

        public BluetoothGattCallback Callback { get; }

        public BluetoothGattCharacteristic Uart => service.Characteristics[0];

        public override void Close() => machine?.Disconnect(this);

        public override void Disconnect()
        {
            machine?.Disconnect(this);
            Binder.Post(() => Callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        public override bool DiscoverServices()
        {
            Binder.Post(() => Callback.OnServicesDiscovered(this, machine != null && machine.IsConnected ? GattStatus.Success : GattStatus.Failure));
            return true;
        }

        /// <summary>
        /// The service is returned whether or not DiscoverServices has run, while Android returns
        /// null until discovery has completed.
        /// </summary>
        public override BluetoothGattService GetService(UUID uuid) => machine != null && service.Uuid.Equals(uuid) ? service : null;

        /// <summary>
        /// Nothing is switched on here, because delivery starts with the descriptor write alone;
        /// Android passes notifications to the callback only for characteristics enabled by this
        /// call.
        /// </summary>
        public override bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => characteristic == Uart;

        public override bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            // Only a value whose first byte is 1, as in ENABLE_NOTIFICATION_VALUE, is accepted,
            // and no OnDescriptorWrite callback follows; Android writes any value, including the
            // indication and disable values, and reports the outcome through OnDescriptorWrite.
            if (!SimulatedMachine.IsClientConfig(descriptor) || descriptor.Value == null || descriptor.Value.Length == 0 || descriptor.Value[0] != 1)
                return false;
            machine.EnableNotifications(this);
            return true;
        }

        public override bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (characteristic != Uart)
                return false;
            // Apart from WritesToRefuse, writes are never refused, so back-to-back writes all go
            // through; Android returns false while an earlier GATT operation on the connection
            // still awaits its callback.
            if (machine.WritesToRefuse > 0)
            {
                machine.WritesToRefuse--;
                return false;
            }
            machine.Write(this, characteristic.GetValue().ToArray());
            return true;
        }
    }
}

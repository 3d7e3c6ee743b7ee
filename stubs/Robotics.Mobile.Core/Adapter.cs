// Stand-in for the Robotics.Mobile.Core BLE library (no registry serves it) and the sensors: its Android Adapter, here the
// phone's radio, the simulated EMGZ310.ComACT sensors (SYROFEN_SENSORS) and one other BLE device; SYROFEN_BLUETOOTH.
// Events are posted to the SynchronizationContext of the constructor (thread pool when none).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Robotics.Mobile.Core.Bluetooth.LE
{
    public class Adapter : IAdapter
    {
        readonly SynchronizationContext context = SynchronizationContext.Current;
        readonly List<Sensor> sensors = new List<Sensor>();
        readonly List<Dev> found = new List<Dev>();
        int scan; // the running scan's number; a stopped scan's timers see a newer one

        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceConnectionEventArgs> DeviceDisconnected;
        public event EventHandler ScanTimeoutElapsed;
        public bool IsScanning { get; private set; }
        // Read at each call, so Bluetooth can be turned off while the app runs.
        static string Bluetooth => (Environment.GetEnvironmentVariable("SYROFEN_BLUETOOTH") ?? "on").Trim().ToLowerInvariant();
        public bool HasBluetooth => Bluetooth != "missing";
        public bool BluetoothIsEnabled => Bluetooth != "missing" && Bluetooth != "off";
        public bool HasBLESupport => Bluetooth != "missing" && Bluetooth != "nole";
        public bool BPermissionNotDetermined => false;
        public bool BPermissionAllowed => true;

        // The phone has one radio: a new Adapter (the app started again) ends the previous one's scan.
        static Adapter radio;

        public Adapter()
        {
            radio?.StopScanningForDevices();
            radio = this;
            string serials = Environment.GetEnvironmentVariable("SYROFEN_SENSORS") ?? "1042,517";
            foreach (string s in serials.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (int.TryParse(s, out int serial) && serial >= 0 && serial <= 0xFFFFFF)
                {
                    sensors.Add(new Sensor(this, serial, sensors.Count));
                }
            }
        }

        // The sensors in order, then the other device, 400 ms apart; the scan ends by itself after a few seconds.
        public void StartScanningForDevices()
        {
            int run = ++scan;
            IsScanning = true;
            int radios = BluetoothIsEnabled && HasBLESupport ? sensors.Count + 1 : 0;
            for (int i = 0; i < radios; i++)
            {
                int radio = i;
                Later(400 * (i + 1), () => { if (run == scan) Found(radio); });
            }
            Later(400 * radios + 3000, () =>
            {
                if (run != scan) return;
                IsScanning = false;
                ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty);
            });
        }

        public void StopScanningForDevices()
        {
            scan++;
            IsScanning = false;
        }

        void Found(int radio)
        {
            Dev d = found.FirstOrDefault(x => x.Radio == radio);
            if (d == null)
            {
                found.Add(d = new Dev(this, radio, radio < sensors.Count ? sensors[radio] : null));
            }
            DeviceDiscovered?.Invoke(this, new DeviceDiscoveredEventArgs { Device = d });
        }

        public void Clear()
        {
            found.Clear();
        }

        public Task<IDevice> ConnectAsync(IDevice device)
        {
            var d = (Dev)device;
            var done = new TaskCompletionSource<IDevice>();
            Later(100, () =>
            {
                d.Connected = true;
                if (d.Sensor != null) d.Sensor.Link = d;
                done.SetResult(d);
            });
            return done.Task;
        }

        // A radio knows only its own devices (a previous start's are not its).
        public void DisconnectDevice(IDevice device)
        {
            if (((Dev)device).adapter == this) Drop((Dev)device);
        }

        // For tests: the connected sensor with this serial goes out of range. False when none is connected.
        public bool DropConnection(int serial)
        {
            Sensor s = sensors.FirstOrDefault(x => x.Serial == serial && x.Link != null && x.Link.Connected);
            if (s == null) return false;
            Drop(s.Link);
            return true;
        }

        void Drop(Dev d)
        {
            if (!d.Connected) return;
            d.Connected = false;
            if (d.Sensor != null && d.Sensor.Link == d) d.Sensor.Stop();
            Later(50, () => DeviceDisconnected?.Invoke(this, new DeviceConnectionEventArgs { Device = d }));
        }

        void Post(Action a)
        {
            if (context != null) context.Post(_ => a(), null);
            else ThreadPool.QueueUserWorkItem(_ => a());
        }

        void Later(int ms, Action a)
        {
            Task.Delay(ms).ContinueWith(_ => Post(a));
        }

        // kind 0: the RALVIDOR service, 1: its TX characteristic, 2: its RX characteristic.
        static Guid Id(int kind, int serial) => Guid.Parse($"0000000{kind}-0000-0041-8154-001f88{serial:x6}");

        class Dev : IDevice
        {
            public readonly Adapter adapter;
            public readonly int Radio;
            public readonly Sensor Sensor; // null: the device that is no sensor
            public bool Connected;

            public Dev(Adapter adapter, int radio, Sensor sensor)
            {
                this.adapter = adapter;
                Radio = radio;
                Sensor = sensor;
                ID = Guid.Parse($"00000000-0000-0000-0000-5e4500c0ff{radio:x2}");
                Name = sensor != null ? "EMGZ310.ComACT" : "HR Monitor";
                ServiceID = sensor != null && sensor.Index > 0 ? Id(0, sensor.Serial).ToString() : "";
            }

            public event EventHandler ServicesDiscovered;
            public Guid ID { get; }
            public string Name { get; }
            public string ServiceID { get; private set; }
            public IList<IService> Services { get; private set; } = new List<IService>();

            public void DiscoverServices()
            {
                adapter.Later(150, () =>
                {
                    if (!Connected) return;
                    IService service = Sensor != null ? Sensor.MakeService(this)
                        : new Svc(Guid.Parse("0000180d-0000-1000-8000-00805f9b34fb")); // heart rate
                    Services = new List<IService> { service };
                    if (Sensor != null) ServiceID = service.ID.ToString();
                    ServicesDiscovered?.Invoke(this, EventArgs.Empty);
                });
            }
        }

        class Svc : IService
        {
            public Svc(Guid id, params ICharacteristic[] characteristics)
            {
                ID = id;
                Characteristics = characteristics.ToList();
            }

            public Guid ID { get; }
            public IList<ICharacteristic> Characteristics { get; }
            public Task<ICharacteristic> GetCharacteristicAsync(Guid id) => Task.FromResult(Characteristics.FirstOrDefault(c => c.ID == id));
        }

        class Chr : ICharacteristic
        {
            readonly Dev owner;
            readonly Action<byte[]> written; // null: not writable (RX, which notifies)
            bool notifying;

            public Chr(Guid id, Dev owner, Action<byte[]> written)
            {
                ID = id;
                this.owner = owner;
                this.written = written;
            }

            public event EventHandler<CharacteristicReadEventArgs> ValueUpdated;
            public Guid ID { get; }
            public byte[] Value { get; private set; }
            public bool CanRead => false;
            public bool CanUpdate => written == null;
            public Task<ICharacteristic> ReadAsync() => Task.FromResult<ICharacteristic>(this);
            public void StartUpdates() { notifying = CanUpdate; }
            public void StopUpdates() { notifying = false; }

            public void Write(byte[] data)
            {
                if (owner.Connected && written != null) written(data);
            }

            public void Notify(byte[] frame)
            {
                if (!notifying || !owner.Connected) return;
                Value = frame;
                ValueUpdated?.Invoke(this, new CharacteristicReadEventArgs { Characteristic = this });
            }
        }

        // One sensor: 8 parameters as raw ints (Output, Filter, Unit, SysF, FmOut, Offset, Gain, Mode), a load that swings
        // slowly, the tare and the calibration factor. Answers go out over RX a few ms after the write, in order.
        class Sensor
        {
            static readonly Stopwatch clock = Stopwatch.StartNew();
            readonly Adapter adapter;
            public readonly int Index;
            public int Serial;
            public Dev Link; // the device object of the last connection
            Chr rx;
            int[] param = { 1, 100, 0, 1000000, 500000, 0, 2000, 0 }, flash;
            double zero, factor = 1000; // the reading (mN) is load (N) x factor - zero
            Timer stream;
            Task tail = Task.CompletedTask;

            public Sensor(Adapter adapter, int serial, int index)
            {
                this.adapter = adapter;
                Serial = serial;
                Index = index;
                flash = (int[])param.Clone();
            }

            double Load => 10 * (Index + 1) + 3 * Math.Sin(clock.Elapsed.TotalSeconds * Math.PI / 4); // N (7 or more), 8 s wave

            public Svc MakeService(Dev d)
            {
                lock (this)
                {
                    rx = new Chr(Id(2, Serial), d, null);
                    return new Svc(Id(0, Serial), new Chr(Id(1, Serial), d, Receive), rx);
                }
            }

            public void Stop()
            {
                lock (this)
                {
                    stream?.Dispose();
                    stream = null;
                }
            }

            // Error codes: 1 unknown command or bad frame, 2 parameter index out of range, 3 serial out of range.
            void Receive(byte[] f)
            {
                lock (this)
                {
                    int a = f.Length >= 9 ? BinaryPrimitives.ReadInt32BigEndian(f.AsSpan(1)) : 0;
                    int b = f.Length >= 9 ? BinaryPrimitives.ReadInt32BigEndian(f.AsSpan(5)) : 0;
                    bool p = a >= 0 && a < param.Length;
                    switch (f.Length >= 9 ? f[0] : -1)
                    {
                        case 1: Command(a); break;
                        case 3: Send(p ? Frame(4, a, param[a]) : Frame(0, 2, 0)); break;
                        case 5: if (p) param[a] = b; else Send(Frame(0, 2, 0)); break;
                        case 6: if (a >= 0 && a <= 0xFFFFFF) Serial = a; else Send(Frame(0, 3, 0)); break;
                        case 7: factor = (b + zero) / Load; break; // SetCalib(mode, mN): the present load reads b
                        default: Send(Frame(0, 1, 0)); break;
                    }
                }
            }

            void Command(int command)
            {
                switch (command)
                {
                    case 0: Stop(); break;
                    case 1: stream ??= new Timer(_ => { lock (this) if (stream != null) Send(Data()); }, null, 100, 100); break;
                    case 2: Stop(); param = (int[])flash.Clone(); break; // Reset: restarts from flash
                    case 3: flash = (int[])param.Clone(); break;
                    case 4: zero = Load * factor; break; // KeyOffset: the present load reads zero
                    default: Send(Frame(0, 1, 0)); break;
                }
            }

            // ActData: the analog outputs follow the reading relative to FmOut (mN): 0..10 V, and 0..20 or 4..20 mA.
            byte[] Data()
            {
                double mN = Load * factor - zero, r = param[4] > 0 ? mN / param[4] : 0;
                int mV = Clamp(10000 * r, -10200, 10200);
                int uA = param[0] == 1 ? Clamp(4000 + 16000 * r, 4000, 20800) : Clamp(20000 * r, 0, 20800);
                return Frame(2, mV, uA, (int)Math.Round(mN));
            }

            static int Clamp(double v, int min, int max) => (int)Math.Round(Math.Clamp(v, min, max));

            static byte[] Frame(byte code, params int[] values)
            {
                var f = new byte[1 + 4 * values.Length];
                f[0] = code;
                for (int i = 0; i < values.Length; i++) BinaryPrimitives.WriteInt32BigEndian(f.AsSpan(1 + 4 * i), values[i]);
                return f;
            }

            void Send(byte[] frame)
            {
                Chr to = rx;
                tail = tail.ContinueWith(_ => Task.Delay(5)).Unwrap().ContinueWith(_ => adapter.Post(() => to?.Notify(frame)));
            }
        }
    }
}

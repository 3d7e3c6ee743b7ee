// Stand-in for the Robotics.Mobile.Core BLE library (no registry serves it) and the sensors: the interfaces, with the
// members the app calls. Adapter.cs holds the phone's radio and the simulated EMGZ310.ComACT sensors.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Robotics.Mobile.Core.Bluetooth.LE
{
    public interface IAdapter
    {
        event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
        event EventHandler<DeviceConnectionEventArgs> DeviceDisconnected;
        event EventHandler ScanTimeoutElapsed;
        bool IsScanning { get; }
        bool HasBluetooth { get; }
        bool BluetoothIsEnabled { get; }
        bool HasBLESupport { get; }
        bool BPermissionNotDetermined { get; }
        bool BPermissionAllowed { get; }
        void StartScanningForDevices();
        void StopScanningForDevices();
        Task<IDevice> ConnectAsync(IDevice device);
        void DisconnectDevice(IDevice device);
        void Clear();
    }

    public interface IDevice
    {
        event EventHandler ServicesDiscovered;
        Guid ID { get; }
        string Name { get; }
        string ServiceID { get; }
        IList<IService> Services { get; }
        void DiscoverServices();
    }

    public interface IService
    {
        Guid ID { get; }
        IList<ICharacteristic> Characteristics { get; }
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        event EventHandler<CharacteristicReadEventArgs> ValueUpdated;
        Guid ID { get; }
        byte[] Value { get; }
        bool CanRead { get; }
        bool CanUpdate { get; }
        Task<ICharacteristic> ReadAsync();
        void StartUpdates();
        void StopUpdates();
        void Write(byte[] data);
    }

    public class DeviceDiscoveredEventArgs : EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceConnectionEventArgs : EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class CharacteristicReadEventArgs : EventArgs
    {
        public ICharacteristic Characteristic { get; set; }
    }
}

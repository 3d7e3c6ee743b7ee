/*
 * Collects nearby Bluetooth LE devices that expose the RALVIDOR service into bleDevices, an
 * observable list kept sorted by converted serial. A scan result takes one of two paths: a device
 * that advertises a ServiceID is checked against the RALVIDOR marker directly. A device without
 * one is connected, has its services discovered and checked, and is then disconnected.
 * bleDeviceIDs blocks duplicate entries, and inserts into bleDevices happen on the main thread so
 * bound UI can observe them. Scanning state changes are reported through OnScanningToggled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Robotics.Mobile.Core.Bluetooth.LE;
using Xamarin.Forms;

namespace SyroFen
{
    public class RALVIDORDeviceListing
    {
        //List of all scanned devices
        public List<IDevice> scanResults;
        //List of scanned BLEDevices
        public ObservableCollection<IDevice> bleDevices;
        //List of scanned IDs
        public List<Guid> bleDeviceIDs;

        public List<IDevice> connectedDevices;

        public delegate void ScanningToggled(bool isScanning);
        public event ScanningToggled OnScanningToggled;

        public RALVIDORDeviceListing(IAdapter adapter)
        {
            scanResults = new List<IDevice>();
            bleDevices = new ObservableCollection<IDevice>();
            bleDeviceIDs = new List<Guid>();
            connectedDevices = new List<IDevice>();

            App.Adapter.DeviceDiscovered += OnDeviceDiscovered;

            // When the scan times out, listeners are told scanning stopped and the adapter is
            // stopped, both on the main thread.
            App.Adapter.ScanTimeoutElapsed += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnScanningToggled(false);
                    App.Adapter.StopScanningForDevices();
                });
            };
        }

        private void OnDeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            // scanResults only records devices without a ServiceID, so those are probed once per
            // scan. Advertising devices reach AddDevice on every report and rely on bleDeviceIDs
            // to avoid repeats.
            if (scanResults.FirstOrDefault(listedDevice => listedDevice.ID.CompareTo(e.Device.ID) == 0) == null)
            {
                if (string.IsNullOrEmpty(e.Device.ServiceID))
                {
                    scanResults.Add(e.Device);
                    FindRALVIDORServiceOn(e.Device);
                }
                else
                {
                    AddDevice(e.Device);
                }
            }
        }

        /// <summary>
        /// Opens a temporary connection just to read the service list; OnServicesDiscovered
        /// disconnects the device again, while connectedDevices keeps the reference.
        /// </summary>
        private async void FindRALVIDORServiceOn(IDevice foundDevice)
        {
            IDevice device = await App.Adapter.ConnectAsync(foundDevice);
            connectedDevices.Add(device);
            device.ServicesDiscovered += OnServicesDiscovered;
            device.DiscoverServices();
        }

        private void AddDevice(IDevice device)
        {
            if (device.ServiceID.Contains(RALVIDORBluetoothLEDevice.RALVIDORServiceIDStringPart))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!bleDeviceIDs.Contains(device.ID))
                    {
                        // The insertion position is the count of listed devices whose converted
                        // serial sorts before the new one. With listed serials A and C, a new B
                        // goes to position 1, which keeps the list ascending under
                        // culture-sensitive string comparison.
                        int position = 0;
                        foreach (IDevice dev in bleDevices)
                        {
                            String compARight = "";
                            String compALeft = dev.ServiceID;
                            compARight = device.ServiceID;

                            compALeft = SerialConverter.ConvertString(compALeft);
                            compARight = SerialConverter.ConvertString(compARight);
                            if (compALeft.CompareTo(compARight) < 0)
                            {
                                position++;
                            }
                        }
                        bleDevices.Insert(position, device);
                        bleDeviceIDs.Add(device.ID);
                    }
                });
            }
        }

        private void OnServicesDiscovered(object sender, EventArgs e)
        {
            IDevice device = sender as IDevice;
            // Unsubscribing first keeps a repeated discovery event from inserting or disconnecting
            // twice.
            device.ServicesDiscovered -= OnServicesDiscovered;
            IService ralvidorService = device.Services.FirstOrDefault(service => service.ID.ToString().Contains(RALVIDORBluetoothLEDevice.RALVIDORServiceIDStringPart));
            if (ralvidorService != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!bleDeviceIDs.Contains(device.ID))
                    {
                        int position = 0;
                        foreach (IDevice dev in bleDevices)
                        {
                            // Ordering here compares the IDs of the RALVIDOR service on each
                            // device; if several services match, the last one in the list wins.
                            String compALeft = "";
                            String compARight = "";
                            foreach (IService srv in dev.Services)
                            {
                                if (srv.ID.ToString().Contains(RALVIDORBluetoothLEDevice.RALVIDORServiceIDStringPart))
                                {
                                    compALeft = srv.ID.ToString();
                                }
                            }
                            foreach (IService srv in device.Services)
                            {
                                if (srv.ID.ToString().Contains(RALVIDORBluetoothLEDevice.RALVIDORServiceIDStringPart))
                                {
                                    compARight = srv.ID.ToString();
                                }
                            }

                            compALeft = SerialConverter.ConvertString(compALeft);
                            compARight = SerialConverter.ConvertString(compARight);
                            if (compALeft.CompareTo(compARight) < 0)
                            {
                                position++;
                            }
                        }
                        bleDevices.Insert(position, device);
                        bleDeviceIDs.Add(device.ID);
                    }
                });
            }
            // The probe connection is dropped whether or not the service was found.
            Device.BeginInvokeOnMainThread(() =>
            {
                App.Adapter.DisconnectDevice(device);
            });
        }

        public void StartScanning()
        {
            // A running scan is stopped first. Both queued actions run on the main thread in
            // order, so the stop call runs before the start call.
            if (App.Adapter.IsScanning)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnScanningToggled(false);
                    App.Adapter.StopScanningForDevices();
                });
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clearing scanResults lets devices without a ServiceID be probed again.
                // bleDevices is kept, and bleDeviceIDs stops those devices from being re-added.
                scanResults.Clear();
                OnScanningToggled(true);
                App.Adapter.StartScanningForDevices();
            });
        }

        public void StopScanning()
        {
            if (App.Adapter.IsScanning)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnScanningToggled(false);
                    App.Adapter.StopScanningForDevices();
                });
            }
        }

        /// <summary>
        /// Unlike the inserts, this runs on the calling thread, and it also calls
        /// App.Adapter.Clear.
        /// </summary>
        public void Clear()
        {
            bleDevices.Clear();
            bleDeviceIDs.Clear();
            App.Adapter.Clear();
        }
    }
}

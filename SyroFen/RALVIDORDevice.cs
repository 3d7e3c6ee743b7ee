/*
 * Manages one Bluetooth LE connection to a device and republishes its readings to the app. Connect
 * opens the link and starts service discovery. When a service whose ID contains the RALVIDOR
 * marker turns up, a RALVIDORCom and RALVIDORDeviceSettings pair is built on it. Once the com
 * layer reports it is initialized, StartBluetooth connects the settings and starts the data
 * stream. Each reading then reaches MessagingCenter on the main thread as DeviceData, and the
 * static CurrentDevice points at the instance last connected until Disconnect clears it.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Robotics.Mobile.Core.Bluetooth.LE;
using Xamarin.Forms;
using SyroFen;

namespace SyroFen
{
    public class DeviceData
    {
        public int voltage;
        public int power;
        public int force;

        public DeviceData(int voltage, int power, int force)
        {
            this.voltage = voltage;
            this.power = power;
            this.force = force;
        }
    }

    public class RALVIDORDevice
    {
        public string SerialNumber { get; set; }
        public string Type { get; set; }
        private RALVIDORCom m_com;
        private RALVIDORDeviceSettings m_deviceSettings;
        private IDevice m_device;
        public static RALVIDORDevice CurrentDevice;

        public event RALVIDORCom.ErrorEventHandler OnError;
        public event EventHandler OnConnected;
        public event EventHandler OnDisconnected;
        public event EventHandler OnInitialized;

        /// <summary>
        /// Subscribes to adapter disconnects before awaiting the connection. If ConnectAsync
        /// returns null, that subscription is removed and no discovery starts. Being async void,
        /// callers cannot await the result.
        /// </summary>
        public async void Connect(IDevice device)
        {
            App.Adapter.DeviceDisconnected += OnDeviceDisconnected;
            Type = (string)new EmptyStringConverter().Convert(device.Name, null, null, null);
            m_device = await App.Adapter.ConnectAsync(device);
            CurrentDevice = this;

            if (m_device == null)
            {
                App.Adapter.DeviceDisconnected -= OnDeviceDisconnected;
                return;
            }
            SerialNumber = SerialConverter.ConvertString(device.ServiceID);
            m_device.ServicesDiscovered += OnServicesDiscovered;
            m_device.DiscoverServices();
        }

        private void OnServicesDiscovered(object sender, EventArgs e)
        {
            // Discovery is one-shot: the handler unsubscribes itself first, so a repeated
            // ServicesDiscovered event does not rebuild the com layer.
            m_device.ServicesDiscovered -= OnServicesDiscovered;

            foreach (IService service in m_device.Services)
            {
                if (service.ID.ToString().Contains(RALVIDORBluetoothLEDevice.RALVIDORServiceIDStringPart))
                {
                    // A previous com/settings pair is detached and closed before it is replaced,
                    // so the old pair stops feeding this object.
                    if (m_com != null)
                    {
                        m_com.OnDataChanged -= OnDataChangedToMessageCenter;
                        m_com.OnInitialized -= OnInitialized;
                        m_com.OnError -= OnError;
                        m_deviceSettings.Disconnect();
                        m_com.Disconnect();
                    }
                    m_com = new RALVIDORCom();
                    m_deviceSettings = new RALVIDORDeviceSettings(m_com);
                    m_com.OnDataChanged += OnDataChangedToMessageCenter;
                    m_com.OnInitialized += (sender2, e2) =>
                    {
                        StartBluetooth();
                    };
                    // This adds the handlers subscribed to this object's OnError at this moment;
                    // since delegates are immutable, handlers added to OnError later are not
                    // forwarded.
                    m_com.OnError += OnError;
                    m_com.Connect(service);
                    if (OnConnected != null)
                    {
                        OnConnected(this, new EventArgs());
                    }
                }
            }
        }

        private void OnDataChangedToMessageCenter(int voltage, int power, int force)
        {
            // Readings are moved to the main thread before publishing. Subscribers must register
            // for "OnDataChanged" with sender type RALVIDORDevice and argument type DeviceData.
            Device.BeginInvokeOnMainThread(() =>
            {
                DeviceData data = new DeviceData(voltage, power, force);

                MessagingCenter.Send(this, "OnDataChanged", data);
            });
        }

        private void OnDeviceDisconnected(object sender, DeviceConnectionEventArgs e)
        {
            // The adapter reports disconnects of any device, so only a matching ID is handled
            // here.
            if (e != null && e.Device != null && m_device != null && e.Device.ID.Equals(m_device.ID))
            {
                App.Adapter.DeviceDisconnected -= OnDeviceDisconnected;
                m_device.ServicesDiscovered -= OnServicesDiscovered;
                if (m_com != null)
                {
                    m_com.OnDataChanged -= OnDataChangedToMessageCenter;
                    m_com.OnInitialized -= OnInitialized;
                    m_com.OnError -= OnError;
                    m_deviceSettings.Disconnect();
                    m_com.Disconnect();
                    m_deviceSettings = null;
                    m_com = null;
                }
                if (OnDisconnected != null)
                {
                    OnDisconnected(this, new EventArgs());
                }
            }
        }

        public async void StartBluetooth()
        {
            try
            {
                // Stops any running stream and pauses 100 ms before connecting the settings layer,
                // then restarts data and raises OnInitialized.
                StopData();
                await Task.Delay(100);
                await m_deviceSettings.Connect();
                StartData();
                OnInitialized(this, new EventArgs());
            }
            catch (TimeoutException)
            {
                // A timeout from any step is reported as "Error_Timeout" and any other exception
                // as "Error_Get_Device_Data", so no exception leaves this async void method.
                if (OnError != null)
                {
                    OnError("Error_Timeout");
                }
            }
            catch (Exception)
            {
                if (OnError != null)
                {
                    OnError("Error_Get_Device_Data");
                }
            }
        }

        public void StopBluetooth()
        {
            StopData();
        }

        public void StartData()
        {
            if (m_com != null)
            {
                m_com.SetCommand(RALVIDORCom.Command.StartData);
            }
        }

        public void StopData()
        {
            if (m_com != null)
            {
                m_com.SetCommand(RALVIDORCom.Command.StopData);
            }
        }

        /// <summary>
        /// Closes the settings and com layers and asks the adapter to drop the link, but leaves
        /// m_com and m_deviceSettings set. CurrentDevice is cleared whichever instance it points
        /// to.
        /// </summary>
        public void Disconnect()
        {
            if (m_com != null)
            {
                m_deviceSettings.Disconnect();
                m_com.Disconnect();
            }
            if (m_device != null)
            {
                App.Adapter.DisconnectDevice(m_device);
            }
            CurrentDevice = null;
        }
        /// <summary>
        /// Returns null before a RALVIDOR service has been found and after a matching disconnect
        /// event.
        /// </summary>
        public RALVIDORDeviceSettings GetDeviceSettings() {
            return m_deviceSettings;
        }
    }
}

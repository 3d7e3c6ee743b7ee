/*
 * Wraps one BLE service as a byte-frame device. Connect finds the receive and transmit
 * characteristics, reads and forwards the receive value once, subscribes to its notifications and
 * then raises OnInitialized. Received values go out through OnDataChanged, and WriteData sends
 * frames on the transmit characteristic once it has been found.
 */
using System;
using System.Linq;
using Robotics.Mobile.Core.Bluetooth.LE;

namespace SyroFen
{
	public class RALVIDORBluetoothLEDevice : IBluetoothLEDevice
	{
		public static Guid ServiceIdRALVIDORCom = Guid.Parse("00000000-0000-0041-8154-001F88000000");
		static Guid CharacteristicIdRALVIDORComTXBase = Guid.Parse("00000001-0000-0041-8154-001F88000000");
		static Guid CharacteristicIdRALVIDORComRXBase = Guid.Parse("00000002-0000-0041-8154-001F88000000");

		public static string RALVIDORServiceIDStringPart
		{
			get
			{
				// GUID strings have 36 characters in five dash-separated groups; characters 14 to
				// 29 cover the third and fourth groups and the first six digits of the last.
				return ServiceIdRALVIDORCom.ToString().Substring(14, 16);
			}
		}

		public event EventHandler OnInitialized;
        public RALVIDORBluetoothLEDevice(IService service)
        {
            m_service = service;
        }


      


		ICharacteristic RALVIDORComTX;
		ICharacteristic RALVIDORComRX;
		readonly IService m_service;
		bool connecting;

		public async void Connect()
		{
			connecting = true;
			var serviceId = m_service.ID;
			// Each characteristic ID keeps its base GUID's first 30 characters and takes the last
			// six hex digits from the service ID, so a service ending in abcdef pairs with
			// characteristics ending in abcdef.
			var characteristicIdRX = new Guid(CharacteristicIdRALVIDORComRXBase.ToString().Substring(0, 30) + serviceId.ToString().Substring(30));
			var characteristicIdTX = new Guid(CharacteristicIdRALVIDORComTXBase.ToString().Substring(0, 30) + serviceId.ToString().Substring(30));

			RALVIDORComRX = m_service.Characteristics.FirstOrDefault(c => c.ID == characteristicIdRX);
			RALVIDORComTX = m_service.Characteristics.FirstOrDefault(c => c.ID == characteristicIdTX);

			// connecting is rechecked after each await because Disconnect may clear it meanwhile;
			// then no further lookup, subscription or OnInitialized follows.
			if (connecting && RALVIDORComRX == null)
			{
				RALVIDORComRX = await m_service.GetCharacteristicAsync(characteristicIdRX);
					if (RALVIDORComRX.CanRead)
					{
					await RALVIDORComRX.ReadAsync();
					OnDataChanged(RALVIDORComRX.Value);
					}
			}

			if (connecting && RALVIDORComTX == null)
			{
				RALVIDORComTX = await m_service.GetCharacteristicAsync(characteristicIdTX);
			}
			if (connecting)
			{
				if (RALVIDORComRX.CanUpdate)
				{
					RALVIDORComRX.ValueUpdated += ValueUpdated;
					RALVIDORComRX.StartUpdates();
				}
				OnInitialized(this, new EventArgs());
			}
		}

		public void Disconnect()
		{
			connecting = false;
			if (RALVIDORComRX != null)
			{
				if (RALVIDORComRX.CanUpdate)
				{
					RALVIDORComRX.StopUpdates();
					RALVIDORComRX.ValueUpdated -= ValueUpdated;
				}
			}
		}

		void ValueUpdated(object sender, CharacteristicReadEventArgs e)
		{
			try
			{
				OnDataChanged(e.Characteristic.Value);
			}
			catch (Exception)
			{
			}
		}

		public event DataChangedEventHandler OnDataChanged;

		public void WriteData(byte[] data)
		{
			if (RALVIDORComTX != null)
			{
				RALVIDORComTX.Write(data);
			}
		}
	}
}

/*
 * Speaks the sensor's command protocol over a BLE device. Commands become 9-byte frames, a code
 * byte and two int32 values with reversed byte order, written on the main thread. Incoming frames
 * are parsed by response code and raised as measurement data with three values, parameter changes
 * or protocol errors. Connect must come first because every other call uses the device it creates;
 * Disconnect removes the handlers while Reconnect keeps them.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace SyroFen
{
	public class RALVIDORCom
	{
		IBluetoothLEDevice m_device;

		public event DataChangedEventHandler OnDataChanged;
		public event ParameterChangedEventHandler OnParameterChanged;
		public event ErrorEventHandler OnError;
		public event EventHandler OnInitialized;

		public void Connect(Robotics.Mobile.Core.Bluetooth.LE.IService service)
		{
			m_device = new RALVIDORBluetoothLEDevice(service);
			m_device.OnDataChanged += ValueChanged;
			m_device.OnInitialized += OnInitialized;
			m_device.Connect();
		}

		public void Disconnect()
		{
			m_device.OnDataChanged -= ValueChanged;
			m_device.OnInitialized -= OnInitialized;
			m_device.Disconnect();
		}

		public void Reconnect()
		{
			m_device.Disconnect();
			m_device.Connect();
		}

		public void SetCommand(Command command)
		{
			WriteValue((byte)CommandCodes.SetCommand, (int)command, 0);
		}

		public void GetParameter(Parameter param)
		{
			WriteValue((byte)CommandCodes.GetParam, (int)param, 0);
		}

		public void SetParameter(Parameter param, int value)
		{
			WriteValue((byte)CommandCodes.SetParam, (int)param, value);
		}

		public void SetSerial(int serial)
		{
			WriteValue((byte)CommandCodes.SetSerial, serial, 0);
		}

		public void Calibrate(int mode, int value)
		{
			WriteValue((byte)CommandCodes.SetCalib, mode, value);
		}


		void WriteValue(byte commandCode, int value1, int value2)
		{
			// The frame is built and written inside the main-thread callback, so the write happens
			// after this method returns.
			Device.BeginInvokeOnMainThread(() =>
			{
				byte[] data = new byte[9];
				using (var stream = new MemoryStream(data))
				{
					BinaryWriter bw = new BinaryWriter(stream);
					bw.Write(commandCode);
					// ReverseOrder flips the four bytes, so on a little-endian host 1000
					// (0x000003E8) goes out as 00 00 03 E8.
					bw.Write(ReverseOrder(value1));
					bw.Write(ReverseOrder(value2));
				}
				m_device.WriteData(data);
			});
		}
					
		void ValueChanged(byte[] data)
		{
			byte responseCode = 0;
			int value1 = 0;
			int value2 = 0;
			int value3 = 0;
			// A short frame stops parsing at the first missing value and leaves the rest 0; an
			// empty frame stays code 0 with value1 0, which the Error branch ignores.
			try
			{
				using (var stream = new MemoryStream(data))
				{
					BinaryReader br = new BinaryReader(stream);
					responseCode = br.ReadByte();
					value1 = ReverseOrder(br.ReadInt32());
					value2 = ReverseOrder(br.ReadInt32());
					// Only measurement frames carry a third value; error and parameter frames have
					// two.
					if (responseCode == (byte)ResponseCodes.ActData)
					{
						value3 = ReverseOrder(br.ReadInt32());
					}
				}
			}
			catch (Exception)
			{
			}

			switch ((ResponseCodes)responseCode)
			{
			case ResponseCodes.ActData:
				ValueChanged(responseCode, value1, value2, value3);
				break;
			case ResponseCodes.Error:
			case ResponseCodes.ActParam:
				ValueChanged(responseCode, value1, value2);
				break;
			}
		}

		static int ReverseOrder(int value)
		{
			var bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			return BitConverter.ToInt32(bytes, 0);
		}

		void ValueChanged(byte responseCode, int value1, int value2, int value3 = 0)
		{
			switch ((ResponseCodes)responseCode)
			{
			case ResponseCodes.Error:
				// Code 0 raises no error; any other code becomes a message key such as
				// Error_Protocol_3.
				if (value1 != 0)
				{
					OnError("Error_Protocol_" + value1);
				}
				break;
			case ResponseCodes.ActData:
				if (OnDataChanged != null)
				{
					OnDataChanged(value1, value2, value3);
				}
				break;
			case ResponseCodes.ActParam:
				OnParameterChanged((Parameter)value1, value2);
				break;
			}
		}

		public enum CommandCodes
		{
			SetCommand = 1,
			GetParam = 3,
			SetParam = 5,
			SetSerial = 6,
			SetCalib = 7
		};
			
		/// <summary>
		/// Values start at 0 in declaration order, so StartData is sent as 1.
		/// </summary>
		public enum Command
		{
			StopData,
			StartData,
			Reset,
			WriteFlash,
			KeyOffset
		};

		public enum ResponseCodes
		{
			Error = 0,         
			ActData = 2,          
			ActParam = 4      
		};

		/// <summary>
		/// NumberOfParameters follows the real parameters and so equals their count, eight.
		/// </summary>
		public enum Parameter
		{
			Output,
			Filter,
			Unit,
			SysF,
			FmOut,
			Offset,
			Gain,
			Mode,
			NumberOfParameters,
		};

		public delegate void ParameterChangedEventHandler(Parameter p, int value);
		/// <summary>
		/// Distinct from the byte-array handler the device events use; it carries the three parsed
		/// measurement values.
		/// </summary>
		public delegate void DataChangedEventHandler(int voltage, int power, int force);
		public delegate void ErrorEventHandler(string errorMessage);
	}
}

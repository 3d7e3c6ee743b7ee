/*
 * Simulates a sensor in memory: WriteData decodes a command frame and, for a start-data command,
 * answers at once through OnDataChanged with a measurement frame holding 1000 and 1000. Connect
 * raises OnInitialized synchronously, with no link setup.
 */
using System;
using System.IO;

namespace SyroFen
{
	public class FakeBluetoothDevice : IBluetoothLEDevice
	{
		public event EventHandler OnInitialized;
		public event DataChangedEventHandler OnDataChanged;

		public void Connect()
		{
			OnInitialized(this, new EventArgs());
		}

		public void Disconnect()
		{
			throw new NotImplementedException();
		}

		public void WriteData(byte[] data)
		{
			byte cmd;
			int param1, param2;
			using (var stream = new MemoryStream(data))
			{
				BinaryReader br = new BinaryReader(stream);
				cmd = br.ReadByte();
				// Each int32 arrives with its bytes reversed, so ReverseOrder restores the host
				// value; the frame needs at least nine bytes.
				param1 = ReverseOrder(br.ReadInt32());
				param2 = ReverseOrder(br.ReadInt32());
			}
			ExecuteCommand(cmd, param1, param2);
		}

		void ExecuteCommand(byte commandCode, int value1, int value2)
		{
			RALVIDORCom.CommandCodes cmd = (RALVIDORCom.CommandCodes)commandCode;
			switch (cmd)
			{
			case RALVIDORCom.CommandCodes.SetCommand:
				RALVIDORCom.Command actCmd = (RALVIDORCom.Command)value1;
				switch (actCmd)
				{
				case RALVIDORCom.Command.StartData:
					SendCommand((byte)RALVIDORCom.ResponseCodes.ActData, 1000, 1000);
					break;
				}
				break;
			}
		}

		void SendCommand(byte responseCode, int value1, int value2)
		{
			// Only the first nine bytes are written and the rest stay zero, so a reader expecting
			// a third value gets 0.
			byte[] data = new byte[20];
			using (var stream = new MemoryStream(data))
			{
				BinaryWriter bw = new BinaryWriter(stream);
				bw.Write(responseCode);
				bw.Write(ReverseOrder(value1));
				bw.Write(ReverseOrder(value2));
			}
			OnDataChanged(data);
		}

		static int ReverseOrder(int value)
		{
			var bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			return BitConverter.ToInt32(bytes, 0);
		}
	}
}

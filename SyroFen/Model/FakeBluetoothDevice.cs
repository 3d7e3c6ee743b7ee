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
				param1 = ReverseOrder(br.ReadInt32());
				param2 = ReverseOrder(br.ReadInt32());
			}
			ExecuteCommand(cmd, param1, param2);
		}

		void ExecuteCommand(byte p1, int p2, int p3)
		{
			RALVIDORCom.CommandCodes cmd = (RALVIDORCom.CommandCodes)p1;
			switch (cmd)
			{
			case RALVIDORCom.CommandCodes.SetCommand:
				RALVIDORCom.Command actCmd = (RALVIDORCom.Command)(p2);
				switch (actCmd)
				{
				case RALVIDORCom.Command.StartData:
					SendCommand((byte)RALVIDORCom.ResponseCodes.ActData, 1000, 1000);
					break;
				}
				break;
			}
		}

		void SendCommand(byte p1, int p2, int p3)
		{
			byte[] data = new byte[20];
			using (var stream = new MemoryStream(data))
			{
				BinaryWriter bw = new BinaryWriter(stream);
				bw.Write(p1);
				bw.Write(ReverseOrder(p2));
				bw.Write(ReverseOrder(p3));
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

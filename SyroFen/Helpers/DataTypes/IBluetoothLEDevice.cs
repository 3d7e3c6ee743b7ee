/*
 * Defines a Bluetooth LE device contract: bytes are written out, and received bytes and
 * initialization arrive through events.
 */
using System;
namespace SyroFen
{
    public delegate void DataChangedEventHandler(byte[] data);

    public interface IBluetoothLEDevice
    {
        event DataChangedEventHandler OnDataChanged;

        event EventHandler OnInitialized;

        void WriteData(byte[] data);

        void Connect();

        void Disconnect();
    }
}

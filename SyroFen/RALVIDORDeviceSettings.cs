/*
 * Keeps a local copy of a force-gauge device's settings and calibration values, synced with the
 * device through a RALVIDORCom link. Incoming parameter events are clamped and scaled by a fixed
 * table of Defaults and stored in properties. The Set methods send a clamped raw integer and store
 * the same value locally. Forces are kept internally in newtons and converted to the chosen Unit
 * when read. Connect reads each parameter in turn, each request waiting for its own reply or
 * error, and Disconnect drops the event subscription taken in the constructor.
 */
using Plugin.DeviceOrientation;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SyroFen
{
    public class RALVIDORDeviceSettings
    {
        public enum OutputModes
        {
            Mode020 = 0,
            Mode420 = 1,
            NumberOfModes = 2
        }

        public enum DeviceModes
        {
            ForceGauge = 0,
            VoltageGauge = 1,
            NumberOfModes = 2
        }

        /// <summary>
        /// Values 0 to 4 match the range that Limit allows for the Unit parameter. NumberOfUnits is
        /// a count, not a unit, and ConvertNToUnit treats it as newtons through its default case.
        /// </summary>
        public enum ForceUnit
        {
            N = 0,
            KN = 1,
            G = 2,
            KG = 3,
            LB = 4,
            NumberOfUnits = 5
        }

        /// <summary>
        /// Maps one device parameter between its raw integer and its user value: raw = user ×
        /// multiplier, clamped to [min, max]. For Gain (multiplier 1000, range 1..20000), raw 1500
        /// reads as 1.5, and a user value of 25 becomes 25000, clamped to 20000.
        /// </summary>
        struct Defaults
        {
            private readonly int min;
            private readonly int max;
            private readonly int multiplier;
            private readonly RALVIDORCom.Parameter type;

            public Defaults(int min, int max, int multiplier, RALVIDORCom.Parameter type)
            {
                this.min = min;
                this.max = max;
                this.multiplier = multiplier;
                this.type = type;
            }

            public float GetFloatValue(int value)
            {
                return (float) (Limit(value) / (double) multiplier);
            }

            /// <summary>
            /// Math.Round uses round-half-to-even, so for Filter (multiplier 10) 2.25 gives 22.5,
            /// which rounds to 22, not 23.
            /// </summary>
            public int GetIntValue(double value)
            {
                return Limit(Math.Round(value * multiplier));
            }

            /// <summary>
            /// Clamps to the range, then the cast truncates any fraction toward zero. Values coming
            /// from GetIntValue are already whole.
            /// </summary>
            public int Limit(double value)
            {
                if (value < min)
                    return min;
                if (value > max)
                    return max;
                return (int) value;
            }
        }

        private const int GainDivider = 1000;
        private const int GainMax = 20000;
        private const int GainMin = 1;
        private const int VMax = 1020;
        private const int VMin = -1020;
        private const int IMax = 2080;
        private const int IMin = 400;

        private double _SysF;
        private double _FmOut;

        public DeviceModes DeviceMode { get; private set; }
        public OutputModes OutputMode { get; private set; }
        public float Filter { get; private set; }
        public ForceUnit Unit { get; private set; }

        /// <summary>
        /// With unit LB, 10 N gives about 2.248. KG goes through grams and then divides by 1000. A
        /// value outside the enum falls to the default and is returned unchanged, as newtons.
        /// </summary>
        public static double ConvertNToUnit(double val, ForceUnit unit)
        {
            const double rUfNToLb = 0.22480900585651398;
            const double rUfNToG = 101.97162628173828;
            switch (unit)
            {
                case ForceUnit.N:
                    return val;
                case ForceUnit.KN:
                    return val / 1000;
                case ForceUnit.G:
                    return val * rUfNToG;
                case ForceUnit.KG:
                    return (val * rUfNToG) / 1000;
                case ForceUnit.LB:
                    return val * rUfNToLb;
                default:
                    return val;
            }
        }
        /// <summary>
        /// Exact inverse of ConvertNToUnit, so a round trip through both returns the input apart
        /// from floating-point error.
        /// </summary>
        public static double ConvertUnitToN(double val, ForceUnit unit)
        {
            const double rUfNToLb = 0.22480900585651398;
            const double rUfNToG = 101.97162628173828;
            switch (unit)
            {
                case ForceUnit.N:
                    return val;
                case ForceUnit.KN:
                    return val * 1000;
                case ForceUnit.G:
                    return val / rUfNToG;
                case ForceUnit.KG:
                    return (val / rUfNToG) * 1000;
                case ForceUnit.LB:
                    return val / rUfNToLb;
                default:
                    return val;
            }
        }

        /// <summary>
        /// The backing field holds newtons, so changing Unit changes what this returns without
        /// touching the stored value. The setter expects a value in the current Unit.
        /// </summary>
        public double SysF
        {
            get { return ConvertNToUnit(_SysF, Unit); }
            private set { _SysF = ConvertUnitToN(value, Unit); }
        }
        public double FmOut
        {
            get { return ConvertNToUnit(_FmOut, Unit); }
            private set { _FmOut = ConvertUnitToN(value, Unit); }
        }
        public int Offset { get; private set; }
        public float Gain { get; private set; }
        public bool PasswordEntered { get; set; }

        /// <summary>
        /// Entries are looked up by position in ParameterChanged and the Set methods, so they must
        /// stay in this order: Output, Filter, Unit, SysF, FmOut, Offset, Gain, Mode.
        /// </summary>
        private readonly Defaults[] DefaultParameters =
        {
            new Defaults(0, 1, 1, RALVIDORCom.Parameter.Output),
            new Defaults(1, 9999, 10, RALVIDORCom.Parameter.Filter),
            new Defaults(0, 4, 1, RALVIDORCom.Parameter.Unit),
            new Defaults(0, 200000000, 1000, RALVIDORCom.Parameter.SysF),
            new Defaults(0, 200000000, 1000, RALVIDORCom.Parameter.FmOut),
            new Defaults(-9999, 9999, 1, RALVIDORCom.Parameter.Offset),
            new Defaults(1, 20000, 1000, RALVIDORCom.Parameter.Gain),
            new Defaults(0, 1, 1, RALVIDORCom.Parameter.Mode)
        };

        private readonly RALVIDORCom m_com;

        /// <summary>
        /// Subscribes before any request is sent, so replies to GetData calls also land in the
        /// properties through ParameterChanged.
        /// </summary>
        public RALVIDORDeviceSettings(RALVIDORCom com)
        {
            com.OnParameterChanged += ParameterChanged;
            m_com = com;
        }

        /// <summary>
        /// Each device reply passes through here and is clamped by its Defaults entry. SysF and
        /// FmOut arrive in thousandths of a newton: raw 5000 is 5.0 N, which is converted to Unit
        /// and back by the setter, so the stored value stays 5.0 N. Parameters with no case are
        /// ignored.
        /// </summary>
        private void ParameterChanged(RALVIDORCom.Parameter p, int value)
        {
            switch (p)
            {
                case RALVIDORCom.Parameter.Output:
                    OutputMode = (OutputModes)DefaultParameters[0].Limit(value);
                    break;

                case RALVIDORCom.Parameter.Filter:
                    Filter = DefaultParameters[1].GetFloatValue(value);
                    break;

                case RALVIDORCom.Parameter.Unit:
                    Unit = (ForceUnit)DefaultParameters[2].Limit(value);
                    break;

                case RALVIDORCom.Parameter.SysF:
                    SysF = ConvertNToUnit(DefaultParameters[3].GetFloatValue(value), Unit);
                    break;

                case RALVIDORCom.Parameter.FmOut:
                    FmOut = ConvertNToUnit(DefaultParameters[4].GetFloatValue(value), Unit);
                    break;

                case RALVIDORCom.Parameter.Offset:
                    Offset = DefaultParameters[5].Limit(value);
                    break;

                case RALVIDORCom.Parameter.Gain:
                    Gain = DefaultParameters[6].GetFloatValue(value);
                    break;

                case RALVIDORCom.Parameter.Mode:
                    DeviceMode = (DeviceModes)DefaultParameters[7].Limit(value);
                    break;
            }
        }

        public float LimitVoltage(float voltage)
        {
            return voltage;
        }

        public float LimitPower(float power)
        {
            return power;
        }

        public async Task Connect()
        {
            await RefreshData();
        }

        public void Disconnect()
        {
            m_com.OnParameterChanged -= ParameterChanged;
        }

        /// <summary>
        /// Requests go out one at a time, and each waits for its reply, so a slow parameter delays
        /// all the ones after it. The first timeout or device error throws and leaves later
        /// parameters unread. The loop assumes the Parameter enum values run contiguously from 0.
        /// </summary>
        public async Task RefreshData()
        {
            for (int i = 0; i < (int)RALVIDORCom.Parameter.NumberOfParameters; i++)
            {
                await GetData((RALVIDORCom.Parameter)i);
            }
        }

        /// <summary>
        /// Returns the raw integer the device reports for p, polling every 10 ms for about five
        /// seconds plus the retry pauses. Temporary handlers catch the matching reply or any error,
        /// and a reply wins over an error if both arrive. The request is posted to the main thread.
        /// </summary>
        private async Task<int> GetData(RALVIDORCom.Parameter p)
        {
            var retValue = 0;
            var errorString = "";
            var gotResult = false;
            var gotError = false;
            RALVIDORCom.ParameterChangedEventHandler paramHandler = new RALVIDORCom.ParameterChangedEventHandler((RALVIDORCom.Parameter changedParameter, int value) =>
             {
                 if (changedParameter == p)
                 {
                     retValue = value;
                     gotResult = true;
                 }
             });
            m_com.OnParameterChanged += paramHandler;
            RALVIDORCom.ErrorEventHandler errorHandler = new RALVIDORCom.ErrorEventHandler((string errorCode) =>
             {
                 gotError = true;
                 errorString = errorCode;
             });
            m_com.OnError += errorHandler;
            await Task.Delay(100);
            Device.BeginInvokeOnMainThread(() => { m_com.GetParameter(p); });
            // Every 100 polls a retry is posted and the loop pauses for a further second. Retries
            // escalate with the counter: beyond 100 the data stream is started and stopped, and
            // beyond 200 the link is also reconnected. Each retry first asks for the next
            // parameter, wrapping to 0, then for p again.
            for (int i = 1; i < 500; i++)
            {
                if (gotResult || gotError)
                {
                    break;
                }
                await Task.Delay(10);
                if (i % 100 == 0)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (i > 200)
                        {
                            Console.WriteLine("m_com.Reconnect");
                            m_com.Reconnect();
                        }
                        if (i > 100)
                        {
                            Console.WriteLine("StartData");
                            m_com.SetCommand(RALVIDORCom.Command.StartData);
                            await Task.Delay(500);
                            Console.WriteLine("StartData");
                            m_com.SetCommand(RALVIDORCom.Command.StopData);
                            await Task.Delay(500);
                        }
                        var nextParameter = (RALVIDORCom.Parameter)(((int)p + 1) % (int)RALVIDORCom.Parameter.NumberOfParameters);
                        Console.WriteLine($"Retry ... {nextParameter}" + i.ToString());
                        m_com.GetParameter(nextParameter);
                        await Task.Delay(100);
                        Console.WriteLine($"Retry ... {p}" + i.ToString());
                        m_com.GetParameter(p);
                    });
                    await Task.Delay(1000);
                }
            }
            // Handlers are removed before returning or throwing, so later calls don't pile up
            // stale subscribers on the shared RALVIDORCom events.
            if (m_com != null)
            {
                m_com.OnError -= errorHandler;
                m_com.OnParameterChanged -= paramHandler;
            }
            // With no reply, a device error is thrown with its code as the message; otherwise a
            // TimeoutException is thrown.
            if (!gotResult)
            {
                if (gotError)
                    throw new Exception(errorString);
                throw new TimeoutException();
            }
            return retValue;
        }

        public void SaveToFlash()
        {
            m_com.SetCommand(RALVIDORCom.Command.WriteFlash);
        }

        public void Reset()
        {
            m_com.SetCommand(RALVIDORCom.Command.Reset);
        }

        public void DoOffset()
        {
            m_com.SetCommand(RALVIDORCom.Command.KeyOffset);
        }

        public void Calibrate(DeviceModes mode, int value)
        {
            m_com.Calibrate((int)mode, value);
        }

        /// <summary>
        /// Local state is updated right after sending, without waiting for the device to confirm.
        /// </summary>
        public void SetOutput(OutputModes outputMode)
        {
            m_com.SetParameter(RALVIDORCom.Parameter.Output, (int)outputMode);
            OutputMode = outputMode;
        }

        /// <summary>
        /// The local value is the raw value scaled back, so it shows the rounding and clamping
        /// actually sent: 0.04 becomes raw 0, is clamped to 1, and reads as 0.1.
        /// </summary>
        public void SetFilter(float value)
        {
            var p = DefaultParameters[1];
            m_com.SetParameter(RALVIDORCom.Parameter.Filter, p.GetIntValue(value));
            Filter = p.GetFloatValue(p.GetIntValue(value));
        }

        /// <summary>
        /// Only the display unit changes. Stored SysF and FmOut stay in newtons, so their getters
        /// now report in the new unit.
        /// </summary>
        public void SetUnit(ForceUnit value)
        {
            m_com.SetParameter(RALVIDORCom.Parameter.Unit, (int)value);
            Unit = value;
        }

        /// <summary>
        /// The input is in the current Unit; it is converted to newtons and sent in thousandths.
        /// With Unit KN, 2.5 becomes 2500 N and raw 2500000.
        /// </summary>
        public void SetSysF(float value)
        {
            var p = DefaultParameters[3];
            m_com.SetParameter(RALVIDORCom.Parameter.SysF, p.GetIntValue(ConvertUnitToN(value, Unit)));
            SysF = ConvertNToUnit(p.GetFloatValue(p.GetIntValue(ConvertUnitToN(value, Unit))), Unit);
        }

        public void SetFmOut(float value)
        {
            var p = DefaultParameters[4];
            m_com.SetParameter(RALVIDORCom.Parameter.FmOut, p.GetIntValue(ConvertUnitToN(value, Unit)));
            FmOut = ConvertNToUnit(p.GetFloatValue(p.GetIntValue(ConvertUnitToN(value, Unit))), Unit);
        }

        /// <summary>
        /// The multiplier is 1, so sending GetIntValue and storing Limit give the same clamped
        /// value; for example, 12000 becomes 9999.
        /// </summary>
        public void SetOffset(int value)
        {
            var p = DefaultParameters[5];
            m_com.SetParameter(RALVIDORCom.Parameter.Offset, p.GetIntValue(value));
            Offset = p.Limit(value);
        }

        public void SetGain(float value)
        {
            var p = DefaultParameters[6];
            m_com.SetParameter(RALVIDORCom.Parameter.Gain, p.GetIntValue(value));
            Gain = p.GetFloatValue(p.GetIntValue(value));
        }

        public void SetMode(DeviceModes value)
        {
            m_com.SetParameter(RALVIDORCom.Parameter.Mode, (int)value);
            DeviceMode = value;
        }

        public void SetSerial(int serial)
        {
            m_com.SetSerial(serial);
        }

        /// <summary>
        /// Built by string concatenation, with every value written as a JSON string and the unit
        /// written by its enum name. Numbers use the current culture, so the decimal separator can
        /// be a comma. SysF and FmOut appear in the current Unit.
        /// </summary>
        public string RawJSON()
        {
            return "{\"settings\": {" +
                "\"mode\" : {\"value\" : \"" + ((int)DeviceMode).ToString() + "\",\"comment\" : \"0 = Force Gauge; 1 = Voltage Gauge\"}," +
                "\"output\" : {\"value\" : \"" + ((int)OutputMode).ToString() + "\",\"comment\" : \"0 = 0 to 20; 1 = 4 to 20\"}," +
                "\"unit\": \"" + Unit.ToString() + "\"," +
                "\"filter\": \"" + Filter.ToString() + "\"" +
                "}," +
                "\"calibrationvalues\": {" +
                "\"sys_f\": \"" + SysF.ToString() + "\"," +
                "\"f@mOut\": \"" + FmOut.ToString() + "\"," +
                "\"offset\": \"" + Offset.ToString() + "\"," +
                "\"gain\": \"" + Gain.ToString() + "\"}" +
                "}";
        }

        /// <summary>
        /// Writes the RawJSON text to the app cache directory, replacing any file of the same name,
        /// and returns the full path.
        /// </summary>
        public string SerializeJSON(string deviceId)
        {
            var content = RawJSON();

            var filename = $"RALVIDOR_EMGZ310.ComACT_{deviceId}_Config.txt";
            var filepath = System.IO.Path.Combine(FileSystem.CacheDirectory, filename);
            System.IO.File.WriteAllText(filepath, content);
            return filepath;
        }
    }
}

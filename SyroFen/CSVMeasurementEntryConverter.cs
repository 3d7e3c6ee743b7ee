/*
 * Converts MeasurementEntry records to comma-separated lines and back, with a header naming the
 * force unit given to the constructor. Force is written and read with the invariant culture, so
 * its decimal point is a dot and cannot clash with the comma separator.
 */
using System;
using System.Globalization;
using TrendRecording;
using SyroFen.Pages;

namespace SyroFen
{
    public class CSVMeasurementEntryConverter : CsvLineConverter<MeasurementEntry>
    {
        private readonly string _unit;

        public CSVMeasurementEntryConverter(string unit = "N")
        {
            _unit = unit;
        }

        public override string FirstCsvLine()
        {
            return "timestamp(ms),force(" + _unit + ")";
        }

        public override string ConvertToString(MeasurementEntry input)
        {
            if (input == null)
            {
                return null;
            }
            // For timestamp 1500 and force 12.5 this yields "1500,12.5".
            return input.timestampMillis.ToString() + "," + input.force.ToString(CultureInfo.InvariantCulture);
        }

        public override MeasurementEntry ConvertToObj(string input)
        {
            if (input == null)
            {
                return null;
            }
            // Fields after the second are ignored, and a line with fewer than two fields throws.
            string[] csvLineValues = input.Split(',');
            return new MeasurementEntry
            {
                timestampMillis = int.Parse(csvLineValues[0]),
                force = float.Parse(csvLineValues[1], CultureInfo.InvariantCulture)
            };
        }
    }
}

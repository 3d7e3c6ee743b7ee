/*
 * Pins the app's conversion and limit rules one at a time. Most tests call the pure converters
 * directly and need no phone. The settings test first opens a sensor, then writes out-of-range
 * values on the UI thread and reads back what the sensor kept. The last test reaches a private
 * static method through reflection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Reflection;
using SyroFen.Pages;
using Xunit;
using Unit = SyroFen.RALVIDORDeviceSettings.ForceUnit;

namespace SyroFen.Tests
{
    public class RulesTests
    {
        [Fact]
        public void SerialIsTheServiceIdsLastSixHexDigitsAsFourDecimals()
        {
            // The last six hex digits 0004d2 are 1234 in decimal. Below, 01e240 is 123456, and
            // only its last four digits, 3456, are kept.
            Assert.Equal("1234", SerialConverter.ConvertString("00000000-0000-0041-8154-001f880004d2"));
            Assert.Equal("3456", SerialConverter.ConvertString("00000000-0000-0041-8154-001f8801e240"));
            // An empty ID or one with no hex digits both give "0000", not an exception.
            Assert.Equal("0000", SerialConverter.ConvertString(""));
            Assert.Equal("0000", SerialConverter.ConvertString("xyz"));
        }

        [Fact]
        public void SensorNameIsShownAsTheProductName()
        {
            var converter = new EmptyStringConverter();
            // Null, blank and "EMGZ310-07" names all show the product name, while a name like "HR
            // Monitor" passes through unchanged.
            Assert.Equal("EMGZ310.ComACT", converter.Convert(null, null, null, null));
            Assert.Equal("EMGZ310.ComACT", converter.Convert(" ", null, null, null));
            Assert.Equal("EMGZ310.ComACT", converter.Convert("EMGZ310-07", null, null, null));
            Assert.Equal("HR Monitor", converter.Convert("HR Monitor", null, null, null));
        }

        [Theory]
        [InlineData(Unit.N, 1000.0)]
        [InlineData(Unit.KN, 1.0)]
        [InlineData(Unit.G, 101971.62628173828)]
        [InlineData(Unit.KG, 101.97162628173828)]
        [InlineData(Unit.LB, 224.80900585651398)]
        public void ForceConvertsBetweenNewtonAndEachUnit(Unit unit, double thousandNewton)
        {
            // Each row checks both directions against 1000 N to six decimals, so a wrong factor or
            // a wrong inverse fails.
            Assert.Equal(thousandNewton, RALVIDORDeviceSettings.ConvertNToUnit(1000, unit), 6);
            Assert.Equal(1000, RALVIDORDeviceSettings.ConvertUnitToN(thousandNewton, unit), 6);
        }

        [Fact]
        public async Task SettingsAreLimitedToTheSensorsRangeAndReadBack()
        {
            Phone.OnSensor("0517");
            // The settings belong to the device that OnSensor connected, so OnSensor must run
            // first.
            var settings = RALVIDORDevice.CurrentDevice.GetDeviceSettings();
            Phone.OnUi(() =>
            {
                // Every value is out of range: filter 0 comes back as 0.1, gain 50 as 20, offset
                // -20000 as -9999 and SysF 3000000 as 200.
                settings.SetFilter(0f);
                settings.SetGain(50f);
                settings.SetOffset(-20000);
                settings.SetUnit(Unit.KN);
                settings.SetSysF(3000000f);
                return true;
            });
            // RefreshData returns a task, so it is started on the UI thread and awaited here
            // before the fields are read.
            await Phone.OnUi(() => settings.RefreshData());

            Assert.Equal(0.1f, settings.Filter);
            Assert.Equal(20f, settings.Gain);
            Assert.Equal(-9999, settings.Offset);
            Assert.Equal(Unit.KN, settings.Unit);
            Assert.Equal(200, settings.SysF, 3);
        }

        [Fact]
        public void RecordedValueIsThePeriodsMostExtreme()
        {
            var extreme = typeof(RALVIDORChartView).GetMethod("getExtremeValue", BindingFlags.NonPublic | BindingFlags.Static);
            // The method is static, so Invoke gets a null target, and each call wraps the values
            // in a new list.
            float Of(params float[] values) => (float)extreme.Invoke(null, new object[] { new List<float>(values) });

            // A high outlier (10) and a low one (-5) both win. With 1, 2, 3 the first value, 1, is
            // returned.
            Assert.Equal(10f, Of(1f, 2f, 10f));
            Assert.Equal(-5f, Of(-5f, 1f, 2f));
            Assert.Equal(1f, Of(1f, 2f, 3f));
        }
    }
}

/*
 * Checks the CSV recorder: one optional metadata line, a header, then one "timestamp,force" line
 * per entry. It also checks that reopening a file reads the entries back into List. NewPath gives
 * each test its own fresh file, so no test sees another's data.
 */
using System.IO;
using System.Linq;
using SyroFen;
using SyroFen.Pages;
using TrendRecording;
using Xunit;

namespace SyroFen.Tests
{
    public class TrendRecordingTests
    {
        static string NewPath()
        {
            // The random directory name means the file never exists beforehand.
            return Path.Combine(Path.GetTempPath(), "syrofen-tests", Path.GetRandomFileName(), "rec.csv");
        }

        [Fact]
        public void NewRecordingWritesMetadataHeaderAndEntries()
        {
            var path = NewPath();
            var recorder = Recorder<MeasurementEntry>.CreateNewRecording(new CSVMeasurementEntryConverter(), path, "{\"settings\": {}}");
            recorder.AddToFile(new MeasurementEntry { timestampMillis = 1000, force = 1.5f });
            recorder.AddToFile(new MeasurementEntry { timestampMillis = 2000, force = -0.25f });
            recorder.Close();

            // The metadata string is written as the first line, above the header.
            Assert.Equal(new[] { "{\"settings\": {}}", "timestamp(ms),force(N)", "1000,1.5", "2000,-0.25" }, File.ReadAllLines(path));

            var again = Recorder<MeasurementEntry>.FromPreviousRecording(new CSVMeasurementEntryConverter(), path);
            again.Close();
            // Reading back skips the metadata line and the header, leaving only the two entries.
            Assert.Equal(new[] { 1.5f, -0.25f }, again.List.Select(e => e.force));
        }

        [Fact]
        public void PreviousRecordingWithoutMetadataIsReadBackAndContinued()
        {
            var path = NewPath();
            var first = Recorder<MeasurementEntry>.CreateNewRecording(new CSVMeasurementEntryConverter(), path);
            first.AddToFile(new MeasurementEntry { timestampMillis = 500, force = 2f });
            first.Close();

            var again = Recorder<MeasurementEntry>.FromPreviousRecording(new CSVMeasurementEntryConverter(), path);
            // The same entry is added to the list and to the file. List ends up with 500 and 900
            // once each, which shows that AddToFile only appends to the file.
            again.AddToList(new MeasurementEntry { timestampMillis = 900, force = 3f });
            again.AddToFile(new MeasurementEntry { timestampMillis = 900, force = 3f });
            again.Close();

            Assert.Equal(new[] { 500f, 900f }, again.List.Select(e => e.timestampMillis));
            Assert.Equal(new[] { 2f, 3f }, again.List.Select(e => e.force));
            // Without metadata the header is the first line, and the new entry is appended after
            // the old one.
            Assert.Equal(new[] { "timestamp(ms),force(N)", "500,2", "900,3" }, File.ReadAllLines(path));
        }
    }
}

/*
 * Converts values of T to and from single CSV lines, including a header line.
 */
namespace TrendRecording
{
    public abstract class CsvLineConverter<T>
    {
        public abstract string FirstCsvLine();
        public abstract string ConvertToString(T input);

        public abstract T ConvertToObj(string input);
    }
}

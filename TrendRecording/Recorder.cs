/*
 * Keeps an observable in-memory list of T records next to a CSV file that is only ever appended
 * to, with the converter turning each record into one line. One factory reloads an existing file
 * into the list and then opens it for appending. The other deletes any old file and writes
 * optional metadata and the header. Writing a line does not add to the list, and vice versa. Close
 * flushes lines still buffered in the writer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace TrendRecording
{
    public class Recorder<T>
    {
        public readonly string Filepath;

        public ObservableCollection<T> List;

        CsvLineConverter<T> _converter;
        StreamWriter _streamWriter;

        public static Recorder<T> FromPreviousRecording(CsvLineConverter<T> converter, string filepath)
        {
            var newObj = new Recorder<T>(converter, filepath);
            // Loading finishes and disposes its reader before the writer opens the same file.
            newObj.LoadFromFile(filepath);
            newObj.SetupStreamWriter(filepath);

            return newObj;
        }

        public static Recorder<T> CreateNewRecording(CsvLineConverter<T> converter, string filepath, 
            string csvMetadata = null)
        {
            var newObj = new Recorder<T>(converter, filepath);
            // Deleting first matters because the writer appends, so leftover rows would otherwise
            // stay above the new header.
            newObj.DeleteIfExists(filepath);
            newObj.SetupStreamWriter(filepath);
            newObj.SetupNewFile(filepath, csvMetadata);

            return newObj;
        }

        private Recorder(CsvLineConverter<T> converter, string filepath)
        {
            Filepath = filepath;
            _converter = converter;
            List = new ObservableCollection<T>();
        }

        public void AddToFile(T entry)
        {
            var csvLine = _converter.ConvertToString(entry);
            _streamWriter.WriteLine(csvLine);
        }

        public void AddToList(T entry)
        {
            List.Add(entry);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return List.GetEnumerator();
        }

        public void Close()
        {
            _streamWriter.Flush();
            _streamWriter.Close();
        }

        private void SetupStreamWriter(string filename)
        {
            var directory = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // With append set to true, existing content is kept and new lines go after it.
            _streamWriter = new StreamWriter(filename, append: true);
        }

        private void DeleteIfExists(string filepath)
        {
            var directory = Path.GetDirectoryName(filepath);
            // File.Delete is skipped when the directory is missing, where it would throw instead
            // of doing nothing.
            if (string.IsNullOrEmpty(directory) || Directory.Exists(directory))
            {
                File.Delete(filepath);
            }
        }

        private void SetupNewFile(string filename, string csvMetadata)
        {
            if (csvMetadata != null)
            {
                _streamWriter.WriteLine(csvMetadata);
            }

            _streamWriter.WriteLine(_converter.FirstCsvLine());
        }

        private void LoadFromFile(string filepath)
        {
            using (var sr = new StreamReader(filepath))
            {
                // A first line that differs from the header counts as metadata, so the header
                // after it is skipped. For example, a file of metadata, header, row gives a list
                // of one row.
                if (sr.ReadLine() != _converter.FirstCsvLine())
                {
                    sr.ReadLine();
                }

                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    List.Add(_converter.ConvertToObj(line));
                }
            }
        }
    }
}

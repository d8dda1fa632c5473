/*
 * Collects a user name, a comment and files keyed by path, reading each stream fully into a byte
 * array so the data no longer depends on the caller's stream.
 */
using System.Collections.Generic;
using System.IO;

namespace Dravevio.Robotics.Paint.Io.FileService
{
    public class ChangeSet
    {
        readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();

        public string UserName { get; set; }
        public string UserComment { get; set; }
        internal Dictionary<string, byte[]> Files { get { return _files; } }
        
        public void AddFile(string path, Stream stream)
        {
            byte[] data;
            using (var memoryStream = new MemoryStream())
            {
                // Copies from the stream's current position to its end; the caller's stream is not
                // disposed here.
                stream.CopyTo(memoryStream);
                data = memoryStream.ToArray();
            }
            // Dictionary.Add throws ArgumentException when the same path is added twice.
            _files.Add(path, data);
        }
    }
}

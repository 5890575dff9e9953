/*
 * Wraps one XmlSerializer for T, made once per instance, to write T to a file or memory stream and
 * read it back. A missing file, or XML that fails to deserialize, makes the path overload return
 * default(T). For reference types that is null, so the caller must build a new object.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace FTP.Managers
{
    public class SerializerXml<T>
    {
        private readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

        public void SerializeObject(T value, string path, string name)
        {
            // Creates the folder if needed. File.Create overwrites an existing file.
            Directory.CreateDirectory(path);
            using (var stream = File.Create(Path.Combine(path, name)))
            {
                serializer.Serialize(stream, value);
            }
        }

        public MemoryStream SerializeObject(T value)
        {
            // The stream is left at its end, so callers must rewind it or use ToArray before
            // reading.
            var stream = new MemoryStream();
            serializer.Serialize(stream, value);
            return stream;
        }

        public T DeserializeObject(string path, string name)
        {
            string file = Path.Combine(path, name);
            if (!File.Exists(file))
                return default(T);
            try
            {
                using (var stream = File.OpenRead(file))
                {
                    return DeserializeObject(stream);
                }
            }
            catch (InvalidOperationException)
            {
                // A damaged file reads as no file: the caller starts anew
                return default(T);
            }
        }

        public T DeserializeObject(Stream stream)
        {
            return (T)serializer.Deserialize(stream);
        }
    }
}

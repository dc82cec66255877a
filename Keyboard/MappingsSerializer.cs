using System;
using System.IO;
using System.Xml.Serialization;

namespace Keyboard
{
    public static class MappingsSerializer
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof (Mappings));

        /// <summary>
        ///     Reads a mapping file; null when the file is missing or is not a mapping file.
        /// </summary>
        public static Mappings Deserialize(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return Serializer.Deserialize(stream) as Mappings;
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}

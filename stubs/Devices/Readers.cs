// Stand-in: makes the card-reader stand-ins that the Readers startup argument names.
using System;
using System.Collections.Generic;
using System.Linq;
using PanaceaLib.Hardware;

namespace Devices
{
    public static class Readers
    {
        /// <summary>
        /// One reader for each type name in the comma-separated argument (reader types of this
        /// assembly, matched by name or full name, ignoring case; unknown names are skipped). When
        /// none is named, or none is known, one SimulatedCardReader.
        /// </summary>
        public static List<RFIDReaderBase> FromArgument(string readersArgument)
        {
            var types = typeof(Readers).Assembly.GetTypes()
                .Where(t => typeof(RFIDReaderBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
            var readers = new List<RFIDReaderBase>();
            var names = (readersArgument ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n.Trim())
                .Where(n => n.Length > 0);
            foreach (var name in names)
            {
                var type = types.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)
                                                     || string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
                if (type != null)
                {
                    readers.Add((RFIDReaderBase)Activator.CreateInstance(type));
                }
            }
            if (readers.Count == 0)
            {
                readers.Add(new SimulatedCardReader());
            }
            return readers;
        }
    }
}

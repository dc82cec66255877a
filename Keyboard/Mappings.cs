/*
 * Root of a layout's XML caption file: Map entries under AllMappings, each written as a Map
 * element, plus whether the layout has AltGr captions.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Keyboard
{
    /// <summary>
    ///     The captions of one keyboard layout (Resources\KeyboardMappings\&lt;culture&gt;.xml).
    /// </summary>
    [XmlRoot("Mappings")]
    public class Mappings
    {
        public Mappings()
        {
            AllMappings = new List<Map>();
        }

        public bool SupportsAltGr { get; set; }

        [XmlArrayItem("Map")]
        public List<Map> AllMappings { get; set; }
    }
}

using System.Xml.Serialization;

namespace Keyboard
{
    /// <summary>
    ///     The captions of one key: Key is the VirtualKeyCode name of the key (VK_A, OEM_1, ...).
    /// </summary>
    public class Map
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public string ShiftValue { get; set; }

        [XmlAttribute]
        public string AltGrValue { get; set; }

        [XmlAttribute]
        public bool CapsLikeShift { get; set; }
    }
}

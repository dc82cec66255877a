using System;
using System.IO;
using System.Linq;
using Keyboard;
using WindowsInput;
using Xunit;

namespace Panacea.Tests
{
    public class KeyboardMappingsTests
    {
        private static string MappingPath(string culture)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "KeyboardMappings", culture + ".xml");
        }

        [Fact]
        public void ShippedUsMappingGivesTheCaptions()
        {
            var maps = MappingsSerializer.Deserialize(MappingPath("en-US"));

            Assert.NotNull(maps);
            Assert.False(maps.SupportsAltGr);
            var a = maps.AllMappings.Single(m => m.Key == VirtualKeyCode.VK_A.ToString());
            Assert.Equal("a", a.Value);
            Assert.Equal("A", a.ShiftValue);
            Assert.True(a.CapsLikeShift);
            var quote = maps.AllMappings.Single(m => m.Key == VirtualKeyCode.OEM_7.ToString());
            Assert.Equal("'", quote.Value);
            Assert.Equal("\"", quote.ShiftValue);
            Assert.All(maps.AllMappings, m => Assert.True(Enum.TryParse<VirtualKeyCode>(m.Key, out _), m.Key));
        }

        [Fact]
        public void MissingMappingFileGivesNull()
        {
            Assert.Null(MappingsSerializer.Deserialize(MappingPath("xx-XX")));
        }
    }
}

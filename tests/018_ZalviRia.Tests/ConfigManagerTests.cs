/*
 * Checks that XConfigManager round-trips INI values. Written values go into the given file, and
 * reads find them with section and key names in any case, with surrounding quotes dropped. A
 * missing key, section or file yields the caller's default, and a write into a folder that does
 * not exist must throw.
 */
using System;
using System.IO;
using Xunit;

namespace ZalviRia.Tests
{
    /// <summary>
    /// XConfigManager reads and writes INI files through kernel32's profile functions, which the
    /// libkernel32.so stand-in (stubs/kernel32) provides on Linux.
    /// </summary>
    public class ConfigManagerTests
    {
        [Fact]
        public void WrittenValuesAreReadBackAndMissingKeysGiveTheDefault()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            // The seed file has spaces around the equals sign and a quoted value, so the reads
            // below also cover overwriting such a line and unquoting a value.
            File.WriteAllText(file, "[Proxy]\r\nProxyDnsIp = 10.0.0.1\r\n\r\n[769]\r\nFqdn=\"bank.example\"\r\n");
            var config = new XConfigManager();

            config.WriteProfileValue("Proxy", "ProxyDnsIp", "127.0.0.1", file);
            // The section name is in lowercase here, so reading it back under Proxy only works if
            // the write merged into the existing section.
            config.WriteProfileValue("proxy", "ProxyPort", "3128", file);
            config.WriteProfileValue("778", "OverwriteParameters", "Y", file);

            Assert.Equal("127.0.0.1", config.GetProfileValue("Proxy", "ProxyDnsIp", string.Empty, file));
            Assert.Equal("3128", config.GetProfileValue("Proxy", "proxyport", string.Empty, file));
            Assert.Equal("bank.example", config.GetProfileValue("769", "Fqdn", string.Empty, file));
            Assert.Equal("Y", config.GetProfileValue("778", "OverwriteParameters", "N", file));
            Assert.Equal("N", config.GetProfileValue("769", "OverwriteParameters", "N", file));
            Assert.Equal("none", config.GetProfileValue("Proxy", "ProxyUser", "none", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini")));
        }

        [Fact]
        public void AFailedWriteThrows()
        {
            // The file sits two folders deep in folders that were never made, so the profile write
            // cannot create it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "missing", "settings.ini");
            Assert.Throws<ArgumentException>(() => new XConfigManager().WriteProfileValue("Proxy", "ProxyPort", "3128", file));
        }
    }
}

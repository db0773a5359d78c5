/*
 * Tests ConfigFile on ini files written to fresh temporary folders. Key lookup ignores case, and
 * missing or unparsable values fall back to the given default. Save rewrites only changed values
 * and keeps comments and spacing.
 */
using System.IO;
using nortero.IO;
using Xunit;

namespace TwoDnsClient.Tests.nortero
{
    public class ConfigFileTests
    {
        private static string WriteIni(string text)
        {
            string filename = Path.Combine(AppFolders.CreateTemporaryDirectory(), "test.ini");
            File.WriteAllText(filename, text);
            return filename;
        }

        [Fact]
        public void ReadsKeysCaseInsensitivelyWithDefaults()
        {
            // Port = achtzig is not a number, so GetInt returns the default 80.
            ConfigFile config = new ConfigFile(WriteIni("; Kommentar\nHost = example.org\nPort = achtzig\n"));
            Assert.False(config.IsNewFile);
            Assert.Equal("example.org", config.GetString("HOST"));
            Assert.Equal(80, config.GetInt("port", 80));
            Assert.Equal("fehlt", config.GetString("Missing", "fehlt"));
            // When a key appears twice in different case, the later line wins.
            Assert.Equal("zwei", new ConfigFile(WriteIni("Key = eins\nKEY = zwei\n")).GetString("Key"));

            // A missing file is not an error: IsNewFile is true and lookups give their defaults.
            ConfigFile missing = new ConfigFile(Path.Combine(AppFolders.CreateTemporaryDirectory(), "none.ini"));
            Assert.True(missing.IsNewFile);
            Assert.Equal(300, missing.GetInt("Interval", 300));
        }

        [Fact]
        public void SaveKeepsCommentsAndSpacing()
        {
            string filename = WriteIni("; Kommentar\nHost =  old\n");
            ConfigFile config = new ConfigFile(filename);
            config.SetValue("host", "new");
            config.SetValue("Port", 8080);
            config.Save();
            // The existing line keeps its two spaces after the equals sign, while a new key is
            // appended in the plain Key = Value form.
            Assert.Equal(new[] { "; Kommentar", "Host =  new", "Port = 8080" }, File.ReadAllLines(filename));
            Assert.Equal(8080, new ConfigFile(filename).GetInt("PORT", 0));
        }

        [Fact]
        public void SaveWritesNothingWhenUnchanged()
        {
            string filename = WriteIni("Host = example.org\n");
            ConfigFile config = new ConfigFile(filename);
            // Setting the value the key already has does not count as a change, so Save writes
            // nothing; deleting the file first makes any write visible.
            config.SetValue("Host", "example.org");
            File.Delete(filename);
            config.Save();
            Assert.False(File.Exists(filename));
        }
    }
}

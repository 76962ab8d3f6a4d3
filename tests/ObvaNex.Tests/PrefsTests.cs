/*
 * Checks that objects and doubles stored through TryCatchObscuredPrefs load back unchanged and
 * leave neither their keys nor their values readable in PlayerPrefs.json. It also checks that
 * stored values which do not parse load as null or 0.0 and do not throw.
 */
using System.Collections.Generic;
using System.IO;
using ObvaNex.AntiCheat;
using Xunit;

namespace ObvaNex.Tests
{
    public class PrefsTests
    {
        [Fact]
        public void ObjectsAndDoublesAreStoredObscuredAndLoadBack()
        {
            Config config = new Config { version = 9, keys = new Dictionary<string, string> { { "greeting", "plain words" } } };

            TryCatchObscuredPrefs.SaveObject("secretConfig", config);
            TryCatchObscuredPrefs.SetDoubleAndSave("secretTime", 12.25);

            Assert.Equal("plain words", TryCatchObscuredPrefs.LoadObject<Config>("secretConfig").keys["greeting"]);
            Assert.Equal(12.25, TryCatchObscuredPrefs.GetDouble("secretTime"));
            // The file exists here because SetDoubleAndSave calls Save, which writes the whole
            // dictionary, including the config saved just before.
            string stored = File.ReadAllText("PlayerPrefs.json");
            Assert.DoesNotContain("secret", stored);
            Assert.DoesNotContain("plain words", stored);
            Assert.DoesNotContain("12.25", stored);
        }

        [Fact]
        public void BrokenStoredValuesLoadAsDefault()
        {
            // The values are stored in obscured form, so only their content is broken: one is not
            // JSON and one is not a number.
            ObscuredPrefs.SetString("brokenConfig", "{not json");
            ObscuredPrefs.SetString("brokenTime", "not a number");

            Assert.Null(TryCatchObscuredPrefs.LoadObject<Config>("brokenConfig"));
            Assert.Equal(0.0, TryCatchObscuredPrefs.GetDouble("brokenTime"));
        }
    }
}

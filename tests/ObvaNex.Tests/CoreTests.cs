/*
 * Runs Core against a TestEngine's local server. One test checks that Init fetches the config,
 * logs it in debug mode, caches it and fetches it again when its interval passes. Another checks
 * that DifferentPlatforms adds the platform folder to the path. A third checks that Debug prints
 * only in debug mode while Error always prints.
 */
using System;
using Xunit;

namespace ObvaNex.Tests
{
    public class CoreTests
    {
        [Fact]
        public void InitLoadsTheConfigAndLoadsItAgainWhenTheIntervalExpires()
        {
            using TestEngine engine = new TestEngine();
            // Core.Url is engine.url plus "/app", and Init names its loader "config", so this is
            // the path the first request asks for.
            engine.files["/app/config.json"] = "{\"version\":2,\"enableAnalitics\":true,\"keys\":{\"level\":\"7\"}}";

            string log = TestEngine.CaptureLog(() =>
            {
                // The half-second interval lets the second request arrive well inside RunUntil's
                // five-second limit. Seeing two requests shows that Init wired TimerExpiredEvent
                // back to Load.
                Core.Instance.Init(engine.url, "app", "user", TimeSpan.FromSeconds(0.5));
                Assert.True(engine.RunUntil(() => engine.Requests("/app/config.json") == 2));
            });

            // Asserts that the logged serialization of the parsed config matches the served text
            // exactly.
            Assert.Contains("Config loaded: {\"version\":2,\"enableAnalitics\":true,\"keys\":{\"level\":\"7\"}}", log);
            Config cached = TryCatchObscuredPrefs.LoadObject<Config>("config");
            Assert.Equal("7", cached.keys["level"]);
        }

        [Fact]
        public void DifferentPlatformsAsksThePlatformsFolder()
        {
            using TestEngine engine = new TestEngine();
            // PlatformStr is the Application.platform name, for example "LinuxPlayer" when the
            // test runs on Linux.
            string path = "/app/" + Core.Instance.PlatformStr + "/config.json";
            engine.files[path] = "{\"version\":4}";
            // Set before Init so the first load already uses the platform folder; the next
            // TestEngine sets it back to false.
            Core.Instance.DifferentPlatforms = true;

            Core.Instance.Init(engine.url, "app", null, TimeSpan.FromHours(1));

            Assert.True(engine.RunUntil(() => engine.Requests(path) == 1));
            // The server counts the request before the reply is processed, so the cached copy
            // needs a separate wait.
            Assert.True(engine.RunUntil(() => TryCatchObscuredPrefs.LoadObject<Config>("config") != null));
            Assert.Equal(4, TryCatchObscuredPrefs.LoadObject<Config>("config").version);
        }

        [Fact]
        public void DebugMessagesPrintOnlyInDebugModeAndErrorsAlways()
        {
            string log = TestEngine.CaptureLog(() =>
            {
                // CaptureLog gathers Console.Out (Debug) and Console.Error (Error) into one
                // string.
                Core.Instance.DebugMode = true;
                Core.Instance.Debug("shown");
                Core.Instance.DebugMode = false;
                Core.Instance.Debug("hidden");
                Core.Instance.Error("failure");
            });

            Assert.Contains("shown", log);
            Assert.DoesNotContain("hidden", log);
            Assert.Contains("failure", log);
        }
    }
}

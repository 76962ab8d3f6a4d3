/*
 * Drives ObvaNexBehaviour as Program.Main does. The test checks that the first object to wake
 * keeps running and the second destroys itself. It then checks that frames load and cache the
 * config with an expire time set by cacheHoursInterval, and that OnApplicationQuit reaches
 * TimeController's quit hook.
 */
using System;
using UnityEngine;
using Xunit;

namespace ObvaNex.Tests
{
    public class StartTests
    {
        [Fact]
        public void AwakeMakesTheFirstBehaviourTheOneThatLoadsTheConfig()
        {
            using TestEngine engine = new TestEngine();
            engine.files["/app/config.json"] = "{\"version\":3}";
            GameObject first = new GameObject("first");
            ObvaNexBehaviour behaviour = first.AddComponent<ObvaNexBehaviour>();
            behaviour.serverUrl = engine.url;
            behaviour.appName = "app";
            // Two hours is 7200 seconds, which the expire-time check below relies on.
            behaviour.cacheHoursInterval = 2;
            GameObject second = new GameObject("second");
            second.AddComponent<ObvaNexBehaviour>();

            first.SendMessage("Awake");
            second.SendMessage("Awake");
            Assert.False(first.destroyed);
            Assert.True(second.destroyed);
            // debugMode was never set, so Awake handed its default false to Core.
            Assert.False(Core.Instance.DebugMode);

            bool quit = false;
            TimeController.onApplicationQuit = () => quit = true;
            Func<bool> cached = () => TryCatchObscuredPrefs.LoadObject<Config>("config") != null;
            // The loop stops as soon as the config is cached, or after 300 frames if it never is.
            for (int frame = 0; frame < 300 && cached() == false; ++frame)
            {
                first.SendMessage("Update");
                behaviour.StepCoroutines();
                System.Threading.Thread.Sleep(5);
            }
            first.SendMessage("OnApplicationQuit");
            // The hook is static, so it is cleared to keep it out of later tests.
            TimeController.onApplicationQuit = null;

            Assert.Equal(3, TryCatchObscuredPrefs.LoadObject<Config>("config").version);
            // 7200 seconds ahead of the save, with the lower bound leaving up to 100 seconds for
            // the time the test took since then.
            Assert.InRange(TryCatchObscuredPrefs.GetDouble("config_expireTime") - TimerUtils.CurrentTime, 7100.0, 7200.0);
            Assert.True(quit);
        }
    }
}

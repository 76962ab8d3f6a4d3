/*
 * Runs Loader and ObjectLoader against a local server. The tests cover LoadData's error codes,
 * falling back to the cache on bad data, server errors or no connection, reusing a fresh cache
 * without a request, and the single answer of ConnectionUtils' availability check.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ObvaNex.Web;
using Xunit;

namespace ObvaNex.Tests
{
    public class LoaderTests
    {
        /// <summary>
        /// An hour is long enough that no expiry timer fires while a test runs.
        /// </summary>
        static readonly TimeSpan Hour = TimeSpan.FromHours(1);

        [Fact]
        public void LoadDataHandsOnTheTextOrAnErrorCode()
        {
            using TestEngine engine = new TestEngine();
            engine.files["/app/data.json"] = "data";
            string text = null;
            // -1 means no answer yet, since every asserted code is 0 or more.
            int error = -1;
            Loader.DataEvent complete = (key, data, code) => { text = data; error = code; };

            Loader.LoadData(engine.url + "/app/data.json", DataLocation.Url, complete);
            Assert.True(engine.RunUntil(() => error != -1));
            Assert.Equal("data", text);
            // Code 0 means the text arrived.
            Assert.Equal(0, error);

            error = -1;
            Loader.LoadData(engine.url + "/app/missing.json", DataLocation.Url, complete);
            Assert.True(engine.RunUntil(() => error != -1));
            // A 404 reply gives code 1, and the text still carries a message that names the
            // status.
            Assert.Equal(1, error);
            Assert.Contains("404", text);

            Loader.LoadData("not a url", DataLocation.Url, complete);
            // Asserted without running any frame: for a string that is not a URL, the callback
            // with code 2 comes during the call itself.
            Assert.Equal(2, error);
        }

        [Fact]
        public void LoadFallsBackToTheCacheOnBadJsonOrAServerError()
        {
            using TestEngine engine = new TestEngine();
            Core.Instance.Init(engine.url, "app", null, Hour);
            Loader loader = new Loader("kept");
            loader.SaveToCache(new Config { version = 7 });

            // "{broken" is served with status 200 but does not parse; null leaves the path
            // unserved, so the server answers 404.
            foreach (string served in new string[] { "{broken", null })
            {
                engine.files.TryRemove("/app/kept.json", out _);
                if (served != null)
                    engine.files["/app/kept.json"] = served;
                Config result = null;
                bool? isError = null;
                // In both cases the callback is asserted to get the cached version 7 together with
                // an error flag of true.
                loader.Load<Config>((obj, error) => { result = obj; isError = error; });

                Assert.True(engine.RunUntil(() => isError.HasValue));
                Assert.True(isError.Value);
                Assert.Equal(7, result.version);
            }
        }

        [Fact]
        public void OfflineRaisesLoadedEventWithTheCachedObject()
        {
            using TestEngine engine = new TestEngine();
            // FreePort's port has no listener after it returns, so the connection is refused and
            // the loader works offline.
            Core.Instance.Init("http://127.0.0.1:" + TestEngine.FreePort(), "app", null, Hour);
            ObjectLoader<Config> loader = new ObjectLoader<Config>("offline", TimeSpan.Zero);
            loader.SaveToCache(new Config { version = 5 });
            bool raised = false;
            Config loaded = null;
            loader.LoadedEvent += (config) => { raised = true; loaded = config; };

            loader.Load();

            Assert.True(engine.RunUntil(() => raised));
            Assert.Equal(5, loaded.version);
            // The offline load leaves the cached object as it was.
            Assert.Equal(5, loader.LoadFromCache<Config>().version);
        }

        [Fact]
        public void ASecondLoaderAfterALoadUsesTheCacheUntilTheIntervalPasses()
        {
            using TestEngine engine = new TestEngine();
            engine.files["/app/scheduled.json"] = "{\"version\":8}";
            Core.Instance.Init(engine.url, "app", null, Hour);
            ObjectLoader<Config> first = new ObjectLoader<Config>("scheduled", Hour);
            Config loaded = null;
            first.LoadedEvent += (config) => loaded = config;
            first.Load();
            Assert.True(engine.RunUntil(() => loaded != null));

            // A second loader with the same name is made after the first has cached the result. It
            // is asserted not to be Expired, so Get returns version 8 from the cache, and 0.3
            // seconds of frames add no second request.
            ObjectLoader<Config> second = new ObjectLoader<Config>("scheduled", Hour);

            Assert.False(second.Expired);
            Assert.Equal(8, second.Get().version);
            engine.RunUntil(() => false, 0.3);
            Assert.Equal(1, engine.Requests("/app/scheduled.json"));
        }

        [Fact]
        public void ConnectionCheckAnswersOnceOrFalseWhenTheServerIsSilent()
        {
            using TestEngine engine = new TestEngine();
            Core.Instance.Init(engine.url, "app", null, Hour);
            int answers = 0;
            bool available = false;
            ConnectionUtils.IsInternetAccessAvailable((answer) => { ++answers; available = answer; }, 1.0f);
            // Running 1.2 seconds passes the 1-second timeout, so a second answer from the timer
            // would show up as answers == 2.
            engine.RunUntil(() => false, 1.2);
            Assert.Equal(1, answers);
            Assert.True(available);

            // Accepts TCP connections but never replies, so the HTTP request hangs and only the
            // 0.3-second timeout can answer.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            Core.Instance.Init("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port, "app", null, Hour);
            bool? silentAnswer = null;
            Stopwatch clock = Stopwatch.StartNew();
            ConnectionUtils.IsInternetAccessAvailable((answer) => silentAnswer = answer, 0.3f);

            Assert.True(engine.RunUntil(() => silentAnswer.HasValue, 2.0));
            Assert.False(silentAnswer.Value);
            // The lower bound is the timeout itself; the upper one leaves room for frame delays.
            Assert.InRange(clock.Elapsed.TotalSeconds, 0.3, 1.5);
            silent.Stop();
        }
    }
}

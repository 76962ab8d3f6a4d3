/*
 * Tests TimeController's delayed callbacks, its onUpdate hook and its coroutines, with each step
 * driven by TestEngine.Frame. It also tests LongPeriodExpireTimer's expiry event and Dispose, and
 * the TimerUtils conversions between DateTime and seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using Xunit;

namespace ObvaNex.Tests
{
    public class TimeTests
    {
        [Fact]
        public void CallbackRunsOnceAfterItsDelayAndOnUpdateEachFrame()
        {
            using TestEngine engine = new TestEngine();
            float start = Time.realtimeSinceStartup;
            float calledAt = 0.0f;
            int calls = 0;
            int updates = 0;
            // onUpdate is static and runs once on each TimeController.Update, so it is cleared
            // again before the test ends.
            TimeController.onUpdate = () => ++updates;
            TimeController.AddCallback(0.2f, () => { ++calls; calledAt = Time.realtimeSinceStartup; });

            engine.Frame();
            // After one frame the 0.2-second callback is not yet due, though onUpdate has already
            // run once.
            Assert.Equal(0, calls);
            Assert.Equal(1, updates);
            Assert.True(engine.RunUntil(() => calls == 1));
            // One more frame after the call shows that the callback is removed once it has run.
            engine.Frame();
            TimeController.onUpdate = null;

            Assert.Equal(1, calls);
            // Both times come from the same real-time clock, so the call came no earlier than its
            // delay.
            Assert.True(calledAt - start >= 0.2f);
        }

        [Fact]
        public void CoroutineRunsFromTheNextUpdateUntilRemoved()
        {
            using TestEngine engine = new TestEngine();
            int steps = 0;
            // RunCoroutine returns the enumerator that RemoveCoroutine later takes as its handle.
            // With the stub's StartCoroutine running to the first yield in Update, the first Frame
            // gives one step and each later Frame one more.
            IEnumerator routine = TimeController.RunCoroutine(Count(() => ++steps));

            Assert.Equal(0, steps);
            engine.Frame();
            Assert.Equal(1, steps);
            engine.Frame();
            Assert.Equal(2, steps);
            TimeController.RemoveCoroutine(routine);
            engine.Frame();
            engine.Frame();
            Assert.Equal(2, steps);
        }

        static IEnumerator Count(Action step)
        {
            while (true)
            {
                step();
                // Yielding null sets no wait, so the routine goes on in every frame.
                yield return null;
            }
        }

        [Fact]
        public void ExpireTimerRaisesItsEventAtTheMomentUnlessDisposed()
        {
            using TestEngine engine = new TestEngine();
            LongPeriodExpireTimer timer = new LongPeriodExpireTimer();
            int raised = 0;
            timer.timerIntervalExpireEvent += () => ++raised;
            LongPeriodExpireTimer disposed = new LongPeriodExpireTimer();
            bool disposedRaised = false;
            disposed.timerIntervalExpireEvent += () => disposedRaised = true;

            timer.SetExpireTimeByInterval(TimeSpan.FromSeconds(0.3));
            disposed.SetExpireTimeByInterval(TimeSpan.FromSeconds(0.1));
            // Disposed before its 0.1 seconds pass, so its event must not fire, while the other
            // timer's event fires once at 0.3 seconds.
            disposed.Dispose();
            engine.Frame();

            Assert.False(timer.expired);
            Assert.True(engine.RunUntil(() => raised == 1));
            Assert.True(timer.expired);
            Assert.False(disposedRaised);

            // expireTime holds seconds, so a DateTime is converted first; ToString is asserted to
            // show that moment as month, day, year and time.
            timer.expireTime = TimerUtils.DateTimeToSeconds(new DateTime(2030, 1, 2, 3, 4, 5));
            Assert.Equal("01/02/2030 03:04:05", timer.ToString());
            timer.Dispose();
        }

        [Fact]
        public void TimerUtilsCountsSecondsFromTheFirstDay()
        {
            DateTime moment = new DateTime(2026, 12, 13, 19, 2, 3);

            // Seconds count from DateTime(1, 1, 1), so the start of the second day is 24 × 3600 =
            // 86400 seconds.
            Assert.Equal(86400.0, TimerUtils.DateTimeToSeconds(new DateTime(1, 1, 2)));
            Assert.Equal(moment, TimerUtils.SecondsToDateTime(TimerUtils.DateTimeToSeconds(moment)));
            Assert.InRange(TimerUtils.CurrentTime - TimerUtils.DateTimeToSeconds(DateTime.Now), -1.0, 1.0);
        }
    }
}

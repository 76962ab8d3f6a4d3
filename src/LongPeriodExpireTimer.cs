using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace ObvaNex
{
    /// <summary>
    /// Timer whose expire time is handled with arbitrary date and time, that doesn't depend on the real unity time count.
    /// </summary>
    class LongPeriodExpireTimer : IDisposable
    {
        /// <summary>
        /// Absolute expiry moment in seconds on the TimerUtils.CurrentTime scale, so it can be
        /// persisted and compared across sessions.
        /// </summary>
        double m_expireTime;
        double m_timerInterval;

        IEnumerator m_coroutineToRestart;

        public Action timerIntervalExpireEvent;

        /// <summary>
        /// Gets or sets arbitrary expire time.
        /// </summary>
        /// <value>The arbitrary expire time.</value>
        public double expireTime
        {
            get
            {
                return m_expireTime;
            }
            set
            {
                m_expireTime = value;
                // Only a future expiry arms the coroutine; setting a past or zero value, as the
                // loader does on first run, leaves no timer running.
                if (expired == false)
                {
                    // The interval is the remaining seconds, e.g. expiry 100 with current time 40
                    // waits 60 seconds.
                    RestartTimer(m_expireTime - TimerUtils.CurrentTime);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ObvaNex.LongPeriodExpireTimer"/> expired.
        /// </summary>
        /// <value><c>true</c> if expired; otherwise, <c>false</c>.</value>
        public bool expired
        {
            get
            {
                // Reading the getter, not the field, keeps this in step with any override of the
                // property.
                return TimerUtils.CurrentTime >= expireTime;
            }
        }

        /// <summary>
        /// Sets the arbitrary expire time by interval.
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetExpireTimeByInterval(TimeSpan value)
        {
            expireTime = TimerUtils.CurrentTime + value.TotalSeconds;
        }

        IEnumerator Timer()
        {
            // The double interval is narrowed to float, so very long waits lose sub-second
            // precision.
            yield return new WaitForSeconds((float)m_timerInterval);
            timerIntervalExpireEvent.SafeCall();
        }

        void Stop()
        {
            if (m_coroutineToRestart != null)
            {
                // The stop is queued, not immediate, and only takes effect on the next
                // TimeController update.
                TimeController.RemoveCoroutine(m_coroutineToRestart);
                m_coroutineToRestart = null;
            }
        }

        /// <summary>
        /// Each start creates a new enumerator, so the previous one must be stopped first or both
        /// would fire.
        /// </summary>
        void Start()
        {
            m_coroutineToRestart = TimeController.RunCoroutine(Timer());
        }

        void RestartTimer(double interval)
        {
            m_timerInterval = interval;
            Stop();
            Start();
        }

        /// <summary>
        /// Stops the pending timer coroutine so the expire event is not raised after disposal.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        public override string ToString()
        {
            return TimerUtils.SecondsToDateTime(expireTime).ToString(CultureInfo.InvariantCulture);
        }
    }
}

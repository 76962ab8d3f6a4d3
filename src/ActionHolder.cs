using System;
using UnityEngine;

namespace ObvaNex
{
    /// <summary>
    /// A callback due at a moment of real time since startup.
    /// </summary>
    class ActionHolder
    {
        float m_time;
        Action m_action;

        public ActionHolder(float time, Action action)
        {
            m_time = time;
            m_action = action;
        }

        public bool IsReady()
        {
            return Time.realtimeSinceStartup >= m_time;
        }

        public void Call()
        {
            m_action.SafeCall();
        }
    }
}

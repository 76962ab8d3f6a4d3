using System;
using UnityEngine;

namespace ObvaNex
{
    /// <summary>
    /// Calls that do nothing on a null delegate.
    /// </summary>
    static class ActionExtensions
    {
        public static void Call(this Action action)
        {
            if (action != null)
                action();
        }

        public static void Call<T>(this Action<T> action, T a)
        {
            if (action != null)
                action(a);
        }

        public static void Call<T1, T2>(this Action<T1, T2> action, T1 a, T2 b)
        {
            if (action != null)
                action(a, b);
        }

        /// <summary>
        /// An exception thrown by the action is logged, not thrown on.
        /// </summary>
        public static void SafeCall(this Action action)
        {
            try
            {
                action.Call();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

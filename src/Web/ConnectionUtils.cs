using System;

namespace ObvaNex.Web
{
    static class ConnectionUtils
    {
        /// <summary>
        /// Asks the server at Core.Instance.Url; the callback gets true on a reply without error, false
        /// on an error or when no reply came within timeout seconds, and is called once.
        /// </summary>
        public static void IsInternetAccessAvailable(Action<bool> callback, float timeout)
        {
            bool answered = false;
            Action<bool> answer = (available) =>
            {
                if (answered == false)
                {
                    answered = true;
                    callback.Call(available);
                }
            };

            TimeController.AddCallback(timeout, () => answer(false));
            Loader.LoadData(Core.Instance.Url, DataLocation.Url, (key, data, error) => answer(error == 0));
        }
    }
}

// Stand-in for the Discord Game SDK: keeps the activity and queues the update callbacks that
// RunCallbacks then runs. No network.
using System;
using System.Collections.Generic;

namespace Discord
{
    public enum Result { Ok }

    public enum CreateFlags : ulong { Default = 0 }

    public struct Activity
    {
        public string State;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        internal readonly Queue<Action> m_callbacks = new Queue<Action>();
        public Activity m_activity;

        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            m_activity = activity;
            m_callbacks.Enqueue(() => callback(Result.Ok));
        }
    }

    public class Discord
    {
        private readonly ActivityManager m_activityManager = new ActivityManager();

        /// <summary>
        /// Ignores both arguments and never fails, whereas the SDK's constructor throws a
        /// ResultException when no Discord client is running.
        /// </summary>
        public Discord(long clientId, ulong flags) { }

        public ActivityManager GetActivityManager()
        {
            return m_activityManager;
        }

        public void RunCallbacks()
        {
            while (m_activityManager.m_callbacks.Count > 0)
                m_activityManager.m_callbacks.Dequeue()();
        }
    }
}

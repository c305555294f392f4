// Stand-in for Android's activity stack (the device): starts activities, finishes them and resumes the one beneath.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    /// <summary>
    /// Keeps started activities in a list, newest on top, and steps them through the life states;
    /// Start reads only NoHistory from the activity's attribute, so each start makes a new
    /// instance, whereas Android's launch modes such as SingleTop can reuse one.
    /// </summary>
    internal enum LifeState
    {
        Initial,
        Created,
        Started,
        Resumed
    }

    public static class ActivityStack
    {
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly List<Intent> Intents = new List<Intent>();

        // Android takes every life-cycle step on its one main thread; here the threads that start, finish or move activities take turns.
        internal static readonly object MainThread = new object();

        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (Stack)
                {
                    return Stack.ToArray();
                }
            }
        }

        public static Activity Top
        {
            get
            {
                lock (Stack)
                {
                    return Stack.Count == 0 ? null : Stack[Stack.Count - 1];
                }
            }
        }

        public static IReadOnlyList<Intent> StartedIntents
        {
            get
            {
                lock (Intents)
                {
                    return Intents.ToArray();
                }
            }
        }

        public static Activity Start(Type activityType, Action<Activity> beforeCreate)
        {
            lock (MainThread)
            {
                if (!typeof(Activity).IsAssignableFrom(activityType))
                {
                    throw new ArgumentException(activityType + " is not an Activity", nameof(activityType));
                }
                Activity previous = Top;
                previous?.Lower(LifeState.Started);
                var activity = (Activity)Activation.Create(Activation.Constructor(activityType, Type.EmptyTypes));
                beforeCreate?.Invoke(activity);
                lock (Stack)
                {
                    Stack.Add(activity);
                }
                activity.MoveTo(LifeState.Created);
                if (activity.IsFinishing)
                {
                    Remove(activity);
                    activity.Destroy();
                    if (previous != null && Top == previous)
                    {
                        previous.MoveTo(LifeState.Resumed);
                    }
                    return activity;
                }
                if (Top == activity)
                {
                    activity.MoveTo(LifeState.Resumed);
                }
                if (previous != null && Top != previous && !previous.IsDestroyed)
                {
                    previous.Lower(LifeState.Created);
                    if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    {
                        previous.Finish();
                    }
                }
                return activity;
            }
        }

        public static void Reset()
        {
            lock (MainThread)
            {
                Activity[] activities;
                lock (Stack)
                {
                    activities = Stack.ToArray();
                    Stack.Clear();
                }
                lock (Intents)
                {
                    Intents.Clear();
                }
                for (int i = activities.Length - 1; i >= 0; i--)
                {
                    activities[i].IsFinishing = true;
                    activities[i].Destroy();
                }
            }
        }

        internal static void Finish(Activity activity)
        {
            lock (MainThread)
            {
                bool wasTop = Top == activity;
                if (!Remove(activity))
                {
                    return;
                }
                if (wasTop)
                {
                    activity.Lower(LifeState.Started);
                    Top?.MoveTo(LifeState.Resumed);
                }
                activity.Destroy();
            }
        }

        internal static void StartActivity(Intent intent)
        {
            lock (Intents)
            {
                Intents.Add(intent);
            }
            // An intent with no activity type is only logged here; Android hands it to an app that
            // handles it, or throws ActivityNotFoundException when none does.
            if (intent.ActivityType != null)
            {
                Start(intent.ActivityType, null);
            }
            else
            {
                Console.WriteLine("Intent: " + intent);
            }
        }

        private static bool Remove(Activity activity)
        {
            lock (Stack)
            {
                return Stack.Remove(activity);
            }
        }
    }
}

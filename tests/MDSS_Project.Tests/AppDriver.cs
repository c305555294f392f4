using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Acr.UserDialogs;
using Android.App;
using Android.Views;
using Android.Widget;
using MDSS_Project.Droid;
using MdssServer;
using MvvmCross;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// Starts the replacement server once, and the app as Android does; then acts and waits as a user does.
    /// </summary>
    public static class AppDriver
    {
        public const string User = "demo@garsavik.example";
        public const string DeniedUser = "denied@garsavik.example";
        public const string Password = "plow2026";

        /// <summary>
        /// Lazy starts the server only once, on first use, and every test shares it. Port 0 asks
        /// for any free port, so the server's address is read from Server.Url and not fixed here.
        /// </summary>
        private static readonly Lazy<ServerHost> server = new Lazy<ServerHost>(() => ServerHost.Start("http://127.0.0.1:0"));

        public static ServerHost Server => server.Value;

        /// <summary>
        /// This runs once when the test module loads, ahead of any test. A new GUID for each run
        /// gives every run its own data folder, so no run picks up stored data from an earlier one.
        /// </summary>
        [ModuleInitializer]
        internal static void KeepAppDataApart()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "mdss-tests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Launches the app with no session, against the server, at the given location (null: none).
        /// </summary>
        public static void Launch(string location = "44.95,-93.1")
        {
            // A null location removes the variable rather than setting it to empty.
            Environment.SetEnvironmentVariable("MDSS_SERVER_URL", Server.Url);
            Environment.SetEnvironmentVariable("MDSS_LOCATION", location);
            // This clears the answers and dialogs left from an earlier test, so that Shown only
            // sees what this launch produces.
            UserDialogs.Answers.Clear();
            UserDialogs.Shown.Clear();
            Application.Launch<MainApplication>();
            Top<LoginActivity>();
        }

        /// <summary>
        /// Waits for the activity to be on top with its layout shown (each screen's layout holds the loading view).
        /// </summary>
        public static T Top<T>() where T : Activity
        {
            // An activity can be on top before its layout is shown, so the check also waits for
            // the loading view that every screen's layout holds.
            WaitFor(() => ActivityStack.Top is T top && top.FindViewById<View>(Resource.Id.progress_dialog) != null);
            return (T)ActivityStack.Top;
        }

        public static T Fragment<T>() where T : Fragment
        {
            T fragment = null;
            // The assignment inside the lambda keeps the newest matching fragment, and the wait
            // lasts until that fragment has created its view.
            WaitFor(() => (fragment = ActivityStack.Activities.SelectMany(a => a.Fragments).OfType<T>().LastOrDefault())?.View != null);
            return fragment;
        }

        public static void LogIn(string user = User)
        {
            var login = Top<LoginActivity>();
            login.FindViewById<EditText>(Resource.Id.userName).Text = user;
            login.FindViewById<EditText>(Resource.Id.password).Text = Password;
            login.FindViewById<Button>(Resource.Id.signIn).PerformClick();
        }

        /// <summary>
        /// Logs in and, where the group offers operator mode and none is chosen yet, chooses the main mode.
        /// </summary>
        public static HomeFragment LogInToHome()
        {
            LogIn();
            // The mode screen comes up only for some groups, so this waits for whichever screen
            // arrives first.
            WaitFor(() => ActivityStack.Top is AppModeActivity || ActivityStack.Top is MainActivity);
            if (ActivityStack.Top is AppModeActivity)
            {
                Top<AppModeActivity>().FindViewById<Button>(Resource.Id.mainMode).PerformClick();
            }
            return Fragment<HomeFragment>();
        }

        public static void Click(View root, int id)
        {
            root.FindViewById<View>(id).PerformClick();
        }

        public static string Text(View root, int id)
        {
            return root.FindViewById<TextView>(id)?.Text;
        }

        /// <summary>
        /// The name of the mipmap icon that the image view shows (null: none).
        /// </summary>
        public static string Icon(View root, int id)
        {
            var drawable = root.FindViewById<ImageView>(id)?.Drawable;
            // A drawable with no resource id, or no drawable at all, gives null here instead of a
            // failed name lookup.
            return drawable?.ResourceId > 0 ? Application.Context.Resources.GetResourceEntryName(drawable.ResourceId) : null;
        }

        /// <summary>
        /// The rows that the list of the screen shows.
        /// </summary>
        public static List<View> Rows(View root)
        {
            var list = root.FindViewById<ViewGroup>(Resource.Id.recyclerView);
            // Only rows that are currently children of the list count. GetChildAt may still give
            // null, so those are dropped.
            return Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt).Where(row => row != null).ToList();
        }

        /// <summary>
        /// Waits for the row whose view of that id (its title by default) shows the text; returns it.
        /// </summary>
        public static View Row(View root, string text, int id = Resource.Id.title)
        {
            View row = null;
            WaitFor(() => (row = Rows(root).FirstOrDefault(r => Text(r, id) == text)) != null);
            return row;
        }

        /// <summary>
        /// Waits for the row whose title starts with the given text, then taps it.
        /// </summary>
        public static void TapRow(View root, string title)
        {
            View row = null;
            // The == true check treats a row with no title as no match.
            WaitFor(() => (row = Rows(root).FirstOrDefault(r => Text(r, Resource.Id.title)?.StartsWith(title, StringComparison.Ordinal) == true)) != null);
            row.PerformClick();
        }

        public static bool Shown(string text)
        {
            return UserDialogs.Shown.Any(shown => shown.Contains(text));
        }

        public static void LogOut()
        {
            Mvx.Resolve<IAuthenticationService>().PerformLogout();
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            // The condition is checked every 50 ms. On timeout, the message names the top activity
            // and the dialogs shown, to help trace where the wait stopped.
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                {
                    throw new TimeoutException("Waited " + seconds + " s; top activity: " + ActivityStack.Top?.GetType().Name + "; dialogs: " + string.Join(" / ", UserDialogs.Shown));
                }
                Thread.Sleep(50);
            }
        }
    }
}

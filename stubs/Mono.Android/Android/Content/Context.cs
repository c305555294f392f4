// Stand-in for Android's Context and Intent: the app's resources, package name and the way to start screens.
using System;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        private static readonly Resources DeviceResources = new Resources();
        private static readonly Resources.Theme DeviceTheme = new Resources.Theme();

        public virtual Resources Resources => DeviceResources;

        public virtual string PackageName => ResourceTable.PackageName;

        public virtual Context ApplicationContext => Application.Context ?? this;

        public virtual Resources.Theme Theme => DeviceTheme;

        // Reads the string from Resources/values/strings.xml.
        public string GetString(int resId)
        {
            string name = ResourceTable.NameOf("string", resId);
            string path = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml");
            // This returns the default strings.xml text as written, with no locale variants and no
            // unescaping of \n or \', which Android applies.
            return System.Xml.Linq.XDocument.Load(path).Root.Elements("string").First(e => (string)e.Attribute("name") == name).Value;
        }

        public Drawable GetDrawable(int id)
        {
            // Any id gives a Drawable here, while Android throws for an unknown one.
            return new Drawable(id);
        }

        public virtual void StartActivity(Intent intent)
        {
            ActivityStack.StartActivity(intent);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(Context packageContext, Type type)
        {
            ActivityType = type;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        internal Type ActivityType { get; }

        public override string ToString()
        {
            return ActivityType != null ? ActivityType.FullName : Action + " " + Data;
        }
    }
}

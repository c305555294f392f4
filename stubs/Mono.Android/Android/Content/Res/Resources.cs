// Stand-in for Android's resource system: ids and names from the app's generated Resource class, XML files from Resources/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        /// <summary>
        /// Density is fixed at 1, so dp equal pixels here, while on a device it follows the screen.
        /// </summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { Density = 1f };

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored, so every name is looked up in the app's own Resource class.
            return ResourceTable.Find(name, defType);
        }

        public string GetResourceEntryName(int resid)
        {
            // For an unknown id this stub throws InvalidOperationException, where Android throws
            // Resources.NotFoundException.
            return ResourceTable.NameOf(null, resid) ?? throw new InvalidOperationException("Unknown resource id 0x" + resid.ToString("x"));
        }

        public class Theme : Java.Lang.Object
        {
            internal Theme()
            {
            }

            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            {
                // The attribute set, theme and styles are ignored, so each value read from the
                // array is the caller's default, while Android reads them from the XML and the
                // theme.
                return new TypedArray();
            }
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        internal TypedArray()
        {
        }

        public int GetColor(int index, int defValue)
        {
            return defValue;
        }
    }

    internal static class ResourceTable
    {
        internal const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        private static readonly object Gate = new object();
        private static Assembly application;
        private static Dictionary<string, Dictionary<string, int>> tables;

        internal static Assembly Application
        {
            get
            {
                return application;
            }
            set
            {
                lock (Gate)
                {
                    application = value;
                    tables = null;
                }
            }
        }

        internal static string PackageName => (application?.GetName().Name ?? "app").ToLowerInvariant();

        internal static int Find(string reference, string defaultType)
        {
            if (string.IsNullOrEmpty(reference))
            {
                return 0;
            }
            string name = reference.TrimStart('@', '+');
            string type = defaultType;
            int slash = name.IndexOf('/');
            if (slash >= 0)
            {
                type = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            // A package prefix is dropped, so @android:id/list is looked up in the app's own id
            // table, while Android takes it from the framework.
            type = type?.Substring(type.IndexOf(':') + 1);
            return type != null && Tables().TryGetValue(type, out var ids) && ids.TryGetValue(name, out int id) ? id : 0;
        }

        internal static string NameOf(string type, int id)
        {
            foreach (var table in Tables())
            {
                if (type == null || string.Equals(table.Key, type, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var entry in table.Value)
                    {
                        if (entry.Value == id)
                        {
                            return entry.Key;
                        }
                    }
                }
            }
            return null;
        }

        internal static XElement LoadXml(string type, int id)
        {
            string name = NameOf(type, id) ?? throw new InvalidOperationException("No " + type + " resource with id 0x" + id.ToString("x") + " in the Resource class");
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", type, name + ".xml");
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Missing " + type + " resource file " + path, path);
            }
            return XDocument.Load(path).Root;
        }

        internal static IEnumerable<Assembly> Assemblies()
        {
            var assemblies = new List<Assembly> { typeof(ResourceTable).Assembly };
            if (application != null)
            {
                assemblies.Add(application);
                foreach (AssemblyName reference in application.GetReferencedAssemblies())
                {
                    try
                    {
                        assemblies.Add(Assembly.Load(reference));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            return assemblies.Distinct();
        }

        internal static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static Dictionary<string, Dictionary<string, int>> Tables()
        {
            lock (Gate)
            {
                if (tables == null)
                {
                    tables = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
                    Type resource = (application != null ? new[] { application } : Assemblies())
                        .SelectMany(TypesOf)
                        .FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
                    foreach (Type nested in resource?.GetNestedTypes() ?? Type.EmptyTypes)
                    {
                        tables[nested.Name] = nested.GetFields(BindingFlags.Public | BindingFlags.Static)
                            .Where(f => f.FieldType == typeof(int))
                            .ToDictionary(f => f.Name, f => (int)f.GetValue(null));
                    }
                }
                return tables;
            }
        }
    }
}

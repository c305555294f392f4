// Stand-in for Android's LayoutInflater: builds View objects from Resources/layout/<name>.xml by element name and android:id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<string, ConstructorInfo> Constructors = new Dictionary<string, ConstructorInfo>();
        private readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        [ThreadStatic]
        private static Action<View, IAttributeSet> viewInflated;

        // Heard on the inflating thread only, so that screens inflated at once on two threads keep their views apart.
        public static event Action<View, IAttributeSet> ViewInflated
        {
            add => viewInflated += value;
            remove => viewInflated -= value;
        }

        public static LayoutInflater From(Context context)
        {
            return (context as Activity)?.LayoutInflater ?? new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Build(ResourceTable.LoadXml("layout", resource));
            if (root == null)
            {
                return view;
            }
            if (attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            view.LayoutParameters ??= root.CreateLayoutParams();
            return view;
        }

        private View Build(XElement element)
        {
            string name = element.Name.LocalName;
            string id = (string)element.Attribute(XName.Get("id", ResourceTable.AndroidNamespace));
            // Only the layout and id of an <include> are used, while Android also applies its
            // visibility and layout_ attributes.
            if (name == "include")
            {
                View included = Build(ResourceTable.LoadXml("layout", ResourceTable.Find((string)element.Attribute("layout"), "layout")));
                if (id != null)
                {
                    included.Id = ResourceTable.Find(id, "id");
                }
                return included;
            }
            var attrs = new XmlAttributeSet(element);
            // A <merge> element is built here like any other tag, not folded into the parent as
            // Android does.
            View view = (context as Activity)?.OnCreateView(name, context, attrs) ?? Create(name, attrs);
            if (id != null)
            {
                view.Id = ResourceTable.Find(id, "id");
            }
            string visibility = attrs.GetAttributeValue(ResourceTable.AndroidNamespace, "visibility");
            if (visibility != null)
            {
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            }
            // The text is used as written, so @string/... references are shown literally, while
            // Android resolves them.
            string text = attrs.GetAttributeValue(ResourceTable.AndroidNamespace, "text");
            if (text != null && view is TextView textView)
            {
                textView.Text = text;
            }
            if (view is ViewGroup group)
            {
                foreach (XElement child in element.Elements())
                {
                    group.AddView(Build(child));
                }
            }
            viewInflated?.Invoke(view, attrs);
            return view;
        }

        private View Create(string name, IAttributeSet attrs)
        {
            ConstructorInfo constructor;
            lock (Constructors)
            {
                if (!Constructors.TryGetValue(name, out constructor))
                {
                    constructor = Find(name);
                    Constructors[name] = constructor;
                }
            }
            if (constructor == null)
            {
                // An unknown tag gives a plain ViewGroup here, while Android throws
                // InflateException.
                return new ViewGroup(context, attrs);
            }
            object[] arguments = constructor.GetParameters().Length == 2 ? new object[] { context, attrs } : new object[] { context };
            return (View)Activation.Create(constructor, arguments);
        }

        /// <summary>
        /// This matches the last name segment in any loaded assembly and prefers an exact full
        /// name, while Android looks bare names up only in android.widget, android.view and
        /// android.webkit.
        /// </summary>
        private static ConstructorInfo Find(string name)
        {
            string simpleName = name.Substring(name.LastIndexOf('.') + 1);
            ConstructorInfo first = null;
            foreach (Type type in ResourceTable.Assemblies().SelectMany(ResourceTable.TypesOf))
            {
                if (type.Name != simpleName || type.IsAbstract || !type.IsVisible || !typeof(View).IsAssignableFrom(type))
                {
                    continue;
                }
                ConstructorInfo constructor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
                    ?? type.GetConstructor(new[] { typeof(Context) });
                if (constructor == null)
                {
                    continue;
                }
                if (string.Equals(type.FullName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return constructor;
                }
                first ??= constructor;
            }
            return first;
        }

        private sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            private readonly XAttribute[] attributes;

            internal XmlAttributeSet(XElement element)
            {
                attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();
            }

            public int AttributeCount => attributes.Length;

            public string GetAttributeName(int index)
            {
                return attributes[index].Name.LocalName;
            }

            public string GetAttributeValue(int index)
            {
                return attributes[index].Value;
            }

            public string GetAttributeValue(string namespaceURI, string name)
            {
                return attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceURI == null || a.Name.NamespaceName == namespaceURI))?.Value;
            }
        }
    }
}

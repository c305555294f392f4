// Stand-in for Android's options menu: items read from Resources/menu/<name>.xml, kept with their icon and show-as-action.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public interface IMenu
    {
        IMenuItem GetItem(int index);

        IMenuItem FindItem(int id);

        int Size();
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        Drawable Icon { get; }

        IMenuItem SetIcon(int iconRes);

        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2
    }

    public class MenuInflater : Java.Lang.Object
    {
        internal MenuInflater()
        {
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            XName id = XName.Get("id", ResourceTable.AndroidNamespace);
            // Only each item's android:id attribute is read; Android's MenuInflater also applies
            // the title, icon, showAsAction and other item attributes from the XML.
            foreach (XElement item in ResourceTable.LoadXml("menu", menuRes).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                ((Menu)menu).Add(ResourceTable.Find((string)item.Attribute(id), "id"));
            }
        }
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<MenuItem> items = new List<MenuItem>();

        public IMenuItem GetItem(int index)
        {
            lock (items)
            {
                return items[index];
            }
        }

        public IMenuItem FindItem(int id)
        {
            lock (items)
            {
                return items.FirstOrDefault(i => i.ItemId == id);
            }
        }

        public int Size()
        {
            lock (items)
            {
                return items.Count;
            }
        }

        internal void Add(int id)
        {
            lock (items)
            {
                items.Add(new MenuItem(id));
            }
        }
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        private int icon;
        private ShowAsAction showAsAction;

        internal MenuItem(int id)
        {
            ItemId = id;
        }

        public int ItemId { get; }

        public Drawable Icon => icon == 0 ? null : new Drawable(icon);

        public IMenuItem SetIcon(int iconRes)
        {
            icon = iconRes;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum)
        {
            showAsAction = actionEnum;
        }
    }
}

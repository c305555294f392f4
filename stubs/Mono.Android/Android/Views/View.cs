// Stand-in for Android's View and ViewGroup: the view tree a layout builds (ids, visibility, children, layout params; nothing is drawn).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        private IOnTouchListener touchListener;
        private IOnLongClickListener longClickListener;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs)
            : this(context)
        {
        }

        /// <summary>
        /// Context stays null after this constructor; in Xamarin.Android this constructor wraps an
        /// existing Java view, whose Context is set.
        /// </summary>
        protected View(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public event EventHandler Click;

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public Java.Lang.Object Tag { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        /// <summary>
        /// Width and Height are always 0 here because no layout pass runs; on Android they give the
        /// laid-out size in pixels.
        /// </summary>
        public int Width => 0;

        public int Height => 0;

        internal ViewGroup ParentGroup { get; set; }

        public bool PerformClick()
        {
            EventHandler click = Click;
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        public void SetOnTouchListener(IOnTouchListener l)
        {
            touchListener = l;
        }

        public void SetOnLongClickListener(IOnLongClickListener l)
        {
            longClickListener = l;
        }

        // The view gets a touch: its touch listener sees it first.
        public bool DispatchTouchEvent(MotionEvent e)
        {
            // Only the touch listener is asked, and without one the result is false; Android's
            // dispatchTouchEvent falls back to onTouchEvent, which can also raise clicks and long
            // clicks.
            return touchListener != null && touchListener.OnTouch(this, e);
        }

        // The touch was held long enough: the long-click listener is called.
        public bool PerformLongClick()
        {
            return longClickListener != null && longClickListener.OnLongClick(this);
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        /// <summary>
        /// Does nothing here; Android schedules a redraw of the view.
        /// </summary>
        public void Invalidate()
        {
        }

        public T FindViewById<T>(int id)
            where T : View
        {
            return id == -1 ? null : (T)Find(id);
        }

        internal virtual View Find(int id)
        {
            return Id == id ? this : null;
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public int ChildCount
        {
            get
            {
                lock (children)
                {
                    return children.Count;
                }
            }
        }

        public View GetChildAt(int index)
        {
            lock (children)
            {
                return index >= 0 && index < children.Count ? children[index] : null;
            }
        }

        public void AddView(View child)
        {
            AddView(child, -1);
        }

        public void AddView(View child, int index)
        {
            lock (children)
            {
                if (child.ParentGroup != null)
                {
                    // Android throws IllegalStateException with this message instead.
                    throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
                }
                child.LayoutParameters ??= CreateLayoutParams();
                child.ParentGroup = this;
                children.Insert(index < 0 ? children.Count : index, child);
            }
        }

        public void RemoveViewAt(int index)
        {
            RemoveView(GetChildAt(index));
        }

        public void RemoveView(View view)
        {
            lock (children)
            {
                if (children.Remove(view))
                {
                    view.ParentGroup = null;
                }
            }
        }

        internal virtual LayoutParams CreateLayoutParams()
        {
            // Android's base ViewGroup default is a plain LayoutParams(WRAP_CONTENT,
            // WRAP_CONTENT), not MarginLayoutParams.
            return new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        internal override View Find(int id)
        {
            if (Id == id)
            {
                return this;
            }
            View[] snapshot;
            lock (children)
            {
                snapshot = children.ToArray();
            }
            foreach (View child in snapshot)
            {
                View found = child.Find(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 17
    }

    public class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent()
        {
        }

        public float RawX { get; private set; }

        public float RawY { get; private set; }

        public MotionEventActions Action { get; private set; }

        /// <summary>
        /// downTime, eventTime and metaState are dropped; Android keeps them for DownTime,
        /// EventTime and MetaState.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            return new MotionEvent { Action = action, RawX = x, RawY = y };
        }
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0
    }

    [Flags]
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        internal Display()
        {
        }

        public void GetMetrics(DisplayMetrics outMetrics)
        {
            // Only Density is filled in; Android also fills the display width, height and dpi
            // values.
            outMetrics.Density = 1f;
        }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}

// Stand-in for Android's widgets: text, buttons, images, seek bar, switch and search box (they keep their state; nothing is drawn).
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private Color textColor;

        public TextView(Context context)
            : base(context)
        {
        }

        public TextView(Context context, Android.Util.IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public string Text { get; set; }

        public float TextSize { get; set; }

        public Typeface Typeface { get; set; }

        public GravityFlags Gravity { get; set; }

        public void SetTextColor(Color color)
        {
            textColor = color;
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }
    }

    public class Switch : Button
    {
        public Switch(Context context)
            : base(context)
        {
        }

        public bool Checked { get; set; }
    }

    public class ImageView : View
    {
        private Drawable drawable;

        public ImageView(Context context)
            : base(context)
        {
        }

        public void SetImageResource(int resId)
        {
            drawable = new Drawable();
        }

        public void SetImageDrawable(Drawable drawable)
        {
            this.drawable = drawable;
        }
    }

    public class SeekBar : View
    {
        private int progress;

        public SeekBar(Context context)
            : base(context)
        {
        }

        public event EventHandler ProgressChanged;

        public event EventHandler StartTrackingTouch;

        public event EventHandler StopTrackingTouch;

        public int Max { get; set; } = 100;

        // The user drags the thumb to a position: tracking starts, the progress follows, tracking stops.
        public void Drag(int position)
        {
            StartTrackingTouch?.Invoke(this, EventArgs.Empty);
            Progress = position;
            StopTrackingTouch?.Invoke(this, EventArgs.Empty);
        }

        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                int clamped = Math.Clamp(value, 0, Max);
                if (clamped != progress)
                {
                    progress = clamped;
                    ProgressChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    public class SearchView : View
    {
        public SearchView(Context context)
            : base(context)
        {
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public string Query { get; private set; } = "";

        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, Query));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }

            public string NewText { get; }
        }
    }
}

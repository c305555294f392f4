// Stand-in for Android's widgets: text, buttons, images, seek bar, switch and search box (they keep their state; nothing is drawn).
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        private Color textColor;
        private string text;

        public TextView(Context context)
            : base(context)
        {
        }

        public TextView(Context context, Android.Util.IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        // Set by the app or typed by the user: either way the text watchers hear of it.
        public string Text
        {
            get
            {
                // A new TextView gives null here, where Android starts with empty text.
                return text;
            }
            set
            {
                text = value;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(value));
            }
        }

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

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context)
            : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get
            {
                return isChecked;
            }
            set
            {
                if (value != isChecked)
                {
                    isChecked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context)
            : base(context)
        {
        }
    }

    public class ImageView : View
    {
        private Drawable drawable;

        public ImageView(Context context)
            : base(context)
        {
        }

        public Drawable Drawable => drawable;

        public void SetImageResource(int resId)
        {
            drawable = new Drawable(resId);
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

        /// <summary>
        /// Lowering Max leaves a larger Progress as it is; Android also cuts the progress down to
        /// the new max.
        /// </summary>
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

        /// <summary>
        /// submit is ignored; on Android, submit true also submits the query to the query listener.
        /// </summary>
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

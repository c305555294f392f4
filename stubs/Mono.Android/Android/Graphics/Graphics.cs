// Stand-in for Android's android.graphics: colours, points, rectangles, bitmaps and typefaces (kept as values, never drawn).
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        private Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Black => Argb(255, 0, 0, 0);

        public static Color White => Argb(255, 255, 255, 255);

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color((alpha & 0xFF) << 24 | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF));
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return Argb(255, red, green, blue);
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }
    }

    public class PointF : Java.Lang.Object
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap()
        {
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Resources res, int id)
        {
            // This gives an empty bitmap for any id and ignores res, while Android decodes the
            // image and returns null when it cannot.
            return new Bitmap();
        }
    }

    public sealed class Typeface : Java.Lang.Object
    {
        internal Typeface()
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(int resourceId)
        {
            ResourceId = resourceId;
        }

        // The resource the drawable was loaded from (0 when made in code), so that what an image view shows can be told.
        public int ResourceId { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
            : base(0)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}

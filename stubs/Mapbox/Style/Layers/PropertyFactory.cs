// Stand-in for the Mapbox layer property factory: each call names a style property and keeps its value.
using Com.Mapbox.Mapboxsdk.Style.Expressions;

namespace Com.Mapbox.Mapboxsdk.Style.Layers
{
    public static class PropertyFactory
    {
        public static PropertyValue Visibility(string value) => new PropertyValue("visibility", value);

        public static PropertyValue IconImage(string value) => new PropertyValue("icon-image", value);

        public static PropertyValue IconImage(Expression value) => new PropertyValue("icon-image", value);

        public static PropertyValue IconAllowOverlap(Expression value) => new PropertyValue("icon-allow-overlap", value);

        public static PropertyValue TextField(Expression value) => new PropertyValue("text-field", value);

        public static PropertyValue RasterOpacity(Java.Lang.Float value) => new PropertyValue("raster-opacity", value);

        public static PropertyValue RasterFadeDuration(Java.Lang.Float value) => new PropertyValue("raster-fade-duration", value);

        public static PropertyValue LineCap(string value) => new PropertyValue("line-cap", value);

        public static PropertyValue LineJoin(string value) => new PropertyValue("line-join", value);

        /// <summary>
        /// The int is kept as given, while Mapbox's factory turns a colour int into an rgba(...)
        /// string, as it also does for CircleColor(int).
        /// </summary>
        public static PropertyValue LineColor(int value) => new PropertyValue("line-color", value);

        public static PropertyValue LineColor(Expression value) => new PropertyValue("line-color", value);

        public static PropertyValue LineWidth(Java.Lang.Float value) => new PropertyValue("line-width", value);

        public static PropertyValue CircleColor(int value) => new PropertyValue("circle-color", value);

        public static PropertyValue CircleColor(Expression value) => new PropertyValue("circle-color", value);

        public static PropertyValue CircleRadius(Expression value) => new PropertyValue("circle-radius", value);
    }
}

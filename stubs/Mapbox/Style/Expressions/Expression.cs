// Stand-in for Mapbox style expressions: kept as an operator and its arguments, printed as the JSON array form.
using System.Linq;

namespace Com.Mapbox.Mapboxsdk.Style.Expressions
{
    public class Expression
    {
        private readonly string op;
        private readonly object[] arguments;

        private Expression(string op, params object[] arguments)
        {
            this.op = op;
            this.arguments = arguments;
        }

        public static Expression Get(string key) => new Expression("get", key);

        public static Expression Get(string key, Expression inObject) => new Expression("get", key, inObject);

        public static Expression Literal(string value) => new Expression(null, value);

        public static Expression Literal(int value) => new Expression(null, value);

        public static Expression Literal(bool value) => new Expression(null, value);

        public static Expression Rgb(Expression red, Expression green, Expression blue) => new Expression("rgb", red, green, blue);

        public override string ToString()
        {
            if (op == null)
            {
                return Format(arguments[0]);
            }
            return "[" + string.Join(", ", new object[] { op }.Concat(arguments).Select(Format)) + "]";
        }

        private static string Format(object value)
        {
            return value is string text ? "\"" + text + "\"" : value.ToString();
        }
    }
}

// Stand-in for Android's WebView: keeps the HTML it is given (nothing is rendered).
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : View
    {
        private string data;

        public WebView(Context context)
            : base(context)
        {
        }

        public string Data => data;

        public void LoadData(string data, string mimeType, string encoding)
        {
            this.data = data;
        }
    }
}

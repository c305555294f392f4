/*
 * Displays the end-of-shift report as HTML in a WebView. The fragment registers itself with its
 * view model as the listener, and the view model later calls EndOfShiftLoaded when the report text
 * is ready. That callback uses the WebView found in OnViewCreated, so it must not arrive before
 * the view exists.
 */
using Android.OS;
using Android.Views;
using Android.Webkit;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.nav_host_fragment,
        true,
        Popbackstack = true)]
    public class EndOfShiftFragment : BaseFragment<EndOfShiftViewModel>, IEndOfShiftInterface
    {
        /// <summary>
        /// Null until OnViewCreated assigns it.
        /// </summary>
        private WebView ReportWebView;
        #region Overrides

        protected override int FragmentId => Resource.Layout.fragment_end_of_shift;

        public override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Registration happens before any view exists, so the view model holds this fragment
            // as its callback target from creation on.
            this.ViewModel.SetEosListener(this);
        }
        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }
        public override void OnViewCreated (View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            ReportWebView = view.FindViewById<WebView>(Resource.Id.reportWebView);
        }

        #endregion 

        #region Interface Implementation
        public void EndOfShiftLoaded()
        {
            // The report string is loaded directly as UTF-8 HTML content rather than from a URL.
            ReportWebView.LoadData(ViewModel.EosReportText, "text/html; charset=utf-8", "UTF-8");
        }
        #endregion Interface Implementation

    }
}

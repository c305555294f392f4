using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using static Android.Widget.LinearLayout;
using Android.Support.V4.Content.Res;
using Android.Graphics;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    public class CalFragment : BaseFragment<CalViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_cal;

        private LinearLayout CalLayout;
        private DisplayMetrics Metrics;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            CalLayout = view.FindViewById<LinearLayout>(Resource.Id.caldays);
            Metrics = new DisplayMetrics();
            var windowmanager = ((Android.App.Activity)Context).WindowManager;

            windowmanager.DefaultDisplay.GetMetrics(Metrics);
            // When the data is not ready yet, the build waits for the view model's event;
            // otherwise it runs now.
            if (!ViewModel.DataReady)
            {
                ViewModel.CalendarReadyItem += CalendarReady;
            }
            else
            {
                Activity.RunOnUiThread(LoadCal);
            }

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Removing a handler that was never added is a no-op, so this is valid on both paths.
            ViewModel.CalendarReadyItem -= CalendarReady;
        }

        private void CalendarReady(object sender, System.EventArgs args)
        {
            Activity.RunOnUiThread(LoadCal);
        }

        private void LoadCal()
        {
            // Data slots are half-days, so day d uses slots 2d (first cell) and 2d+1 (second
            // cell). For example, day 3 uses slots 6 and 7.
            for (int dayi = 0; dayi < 10; dayi++)
            {
                var dayLayout = new LinearLayout(Activity);
                // The width is 240 dp converted to pixels, e.g. 480 px at density 2.0. The 4 px
                // right margin is in raw pixels.
                var p = new LinearLayout.LayoutParams((int)(240 * Metrics.Density), LayoutParams.MatchParent, 1f);
                p.RightMargin = 4;
                dayLayout.LayoutParameters = p;
                dayLayout.Orientation = Orientation.Vertical;
                // The shade grows with the day index; day 9 gives (90,18,36).
                dayLayout.SetBackgroundColor(Color.Argb(255,10*dayi,2*dayi, 4*dayi));
                CalLayout.AddView(dayLayout);

                TextView dateView = new TextView(Activity);
                // The height is 0 so the weights decide it. The header has weight 1 and each cell
                // weight 5, so the header gets 1/11 of the column.
                LinearLayout.LayoutParams dp = new LinearLayout.LayoutParams(LayoutParams.MatchParent, 0, 1.0f);

                dateView.LayoutParameters = dp;
                dateView.TextSize = 14f;
                var tface = ResourcesCompat.GetFont(Activity,MDSS_Project.Droid.Resource.Font.Akrobat_Regular);
                dateView.Typeface = tface;
                dateView.SetTextColor(Color.Black);
                dateView.SetBackgroundColor(Color.White);
                dateView.Gravity = GravityFlags.Center;
                string datestring = ViewModel.CyneDorDataSourceService.GetDate(dayi*2);
                string dateformattedstring = DateUtil.GetMMMd(datestring) + "\n" + DateUtil.GetDayOfWeekForYYYY_MM_DDString(datestring);
                dateView.Text = dateformattedstring;


                dayLayout.AddView(dateView);

                for (int section = 0; section < 2; section++)
                {
                    var item = (LinearLayout)Activity.LayoutInflater.Inflate(MDSS_Project.Droid.Resource.Layout.CalDayItem, null);
                    item.FindViewById<TextView>(Resource.Id.temp).Text = ViewModel.GetAirTemp(dayi*2+section);
                    item.FindViewById<TextView>(Resource.Id.winds).Text = ViewModel.GetWinds(dayi*2+section);
                    item.FindViewById<TextView>(Resource.Id.probabilitydescription).Text = ViewModel.GetProbabilityDescriptionText(dayi * 2 + section);
                    item.FindViewById<TextView>(Resource.Id.probability).Text = ViewModel.GetPrecip(dayi*2+section);
                    item.FindViewById<TextView>(Resource.Id.probabilityamount).Text = ViewModel.GetProbabilityText(dayi * 2 + section);
                    var img = item.FindViewById<ImageView>(Resource.Id.img);
                    // The icon is resolved by name at runtime. GetIdentifier returns 0 when no
                    // mipmap of that name exists.
                    var drawable = Activity.Resources.GetIdentifier(ViewModel.GetIconName(dayi*2+section), "mipmap", Activity.PackageName);
                    img.SetImageResource(drawable);
                    // The second half-day has white text on the calBottomHalf background.
                    if (section == 1)
                    {
                        item.FindViewById<TextView>(Resource.Id.temp).SetTextColor(Color.White);
                        item.FindViewById<TextView>(Resource.Id.winds).SetTextColor(Color.White);
                        item.FindViewById<TextView>(Resource.Id.probabilitydescription).SetTextColor(Color.White);
                        item.FindViewById<TextView>(Resource.Id.probability).SetTextColor(Color.White);
                        item.FindViewById<TextView>(Resource.Id.probabilityamount).SetTextColor(Color.White);
                    }
                    item.LayoutParameters= new LinearLayout.LayoutParams(LayoutParams.MatchParent, 0, weight: 5.0f);
                    item.Background = Activity.GetDrawable(section == 0 ? Resource.Drawable.calTopHalf : Resource.Drawable.calBottomHalf);
                    dayLayout.AddView(item);
                }
            }
        }
    }
}

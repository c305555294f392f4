using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Hardware.Camera2;
using Android.Hardware;
using Android.Util;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// Hosted in the content_frame of the MainViewModel activity; the third argument adds the
    /// fragment to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    public class FullscreenCameraFragment : BaseFragment<FullscreenCameraViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_fullscreencamera;

        /// <summary>
        /// Only defers to the base class; the layout comes from FragmentId.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

    }
}

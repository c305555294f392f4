// Stand-in for MvvmCross's Android application class: on create it runs the app's setup once.
using System;
using Android.App;
using Android.Runtime;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    public class MvxAppCompatApplication<TSetup, TApplication> : Application where TSetup : MvxAndroidSetup, new() where TApplication : class, IMvxApplication, new()
    {
        private bool _setupDone;

        public MvxAppCompatApplication()
        {
        }

        public MvxAppCompatApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Setup runs here, not from the first activity as in MvvmCross.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            if (_setupDone)
            {
                return;
            }
            _setupDone = true;
            var setup = new TSetup();
            setup.InitializePrimary();
            setup.InitializeSecondary();
        }
    }
}

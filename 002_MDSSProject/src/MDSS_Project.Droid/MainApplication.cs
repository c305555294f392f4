/*
 * Xamarin calls the (IntPtr, JniHandleOwnership) constructor when Android creates the application;
 * the base type pairs Setup with App.
 */
using System;
using Android.App;
using Android.Runtime;
using MvvmCross.Platforms.Android.Views;

namespace MDSS_Project.Droid
{
    [Application]
    public class MainApplication : MvxAppCompatApplication<Setup, App>
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

// Plays Android's part: creates the app's [Application] and starts its launcher activity, then waits until Enter.
using System;
using MDSS_Project.Droid;

namespace Launch
{
    public static class Program
    {
        public static void Main()
        {
            Android.App.Application.Launch<MainApplication>();
            Console.WriteLine("Press Enter to quit.");
            Console.ReadLine();
        }
    }
}

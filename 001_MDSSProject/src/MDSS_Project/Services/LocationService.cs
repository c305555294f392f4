/*
 * Wraps the MvvmCross location watcher, keeping the latest fix and reporting location health to
 * CommonService. Start begins watching once and seeds CurrentLocation from the watcher's cached
 * value. Each fix publishes LocationStartedMessage and sets LocationWorking, which operator mode
 * requires; an error clears it. CheckedLocation becomes true after the first fix or error.
 */
using MvvmCross;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;

namespace MDSS_Project
{
    public class LocationService : ILocationService
    {
        private readonly IMvxLocationWatcher _watcher;
        private readonly IMvxMessenger _messenger;

        bool IsStarted = false;

        public MvxGeoLocation CurrentLocation { get; private set; }

        bool DidGetInitialLocation = false;

        public bool CheckedLocation { get; private set; } = false;

        public LocationService(IMvxLocationWatcher watcher, IMvxMessenger messenger)
        {
            _watcher = watcher;
            _messenger = messenger;
        }

        public void Start()
        {
            // Repeated calls do not restart the watcher.
            if (!IsStarted)
            {
                _watcher.Start(new MvxLocationOptions(), OnLocation, OnError);
                CurrentLocation = _watcher.CurrentLocation;
                if (CurrentLocation != null)
                {
                    DidGetInitialLocation = true;
                }
            }
            IsStarted = true;
        }

        private void OnLocation(MvxGeoLocation location)
        {
            CurrentLocation = location;
            DidGetInitialLocation = true;
            // Published on every fix, not only the first.
            MvvmCross.Mvx.Resolve<IMvxMessenger>().Publish(new LocationStartedMessage(this));
            MvvmCross.Mvx.Resolve<ICommonService>().LocationWorking = true;
            CheckedLocation = true;
        }

        private void OnError(MvxLocationError error)
        {
            MvvmCross.Mvx.Resolve<ICommonService>().LocationWorking = false;
            CheckedLocation = true;
        }

    }
}

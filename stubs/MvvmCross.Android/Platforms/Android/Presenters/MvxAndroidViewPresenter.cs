// Stand-in for MvvmCross's Android view presenter: finds the view of a view model in the app's assembly and shows or closes it on the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Presenters
{
    public class MvxAndroidViewPresenter : IMvxViewPresenter, IMvxAndroidCurrentTopActivity
    {
        private sealed class BackStackEntry
        {
            public Activity Host;
            public int ContainerId;
            public Fragment Shown;
            public List<Fragment> Replaced;
        }

        private readonly Assembly _viewAssembly;
        private readonly List<BackStackEntry> _backStack = new List<BackStackEntry>();
        private Dictionary<Type, Type> _views;

        /// <summary>
        /// Takes a single assembly to search for views, whereas MvvmCross's Android presenter takes
        /// a collection of Android view assemblies.
        /// </summary>
        public MvxAndroidViewPresenter(Assembly viewAssembly)
        {
            _viewAssembly = viewAssembly;
        }

        public Activity Activity => ActivityStack.Top;

        internal IMvxAndroidView Launching { get; set; }

        public async Task<bool> Show(IMvxViewModel viewModel)
        {
            var viewType = ViewTypeFor(viewModel.GetType());
            if (!typeof(Fragment).IsAssignableFrom(viewType))
            {
                var launching = Launching;
                if (launching != null && launching.GetType() == viewType && launching.ViewModel == null)
                {
                    launching.ViewModel = viewModel;
                }
                else
                {
                    ActivityStack.Start(viewType, activity => ((IMvxAndroidView)activity).ViewModel = viewModel);
                }
                return true;
            }
            var attribute = viewType.GetCustomAttribute<MvxFragmentPresentationAttribute>()
                ?? throw new InvalidOperationException(viewType.Name + " has no [MvxFragmentPresentation]");
            var hostType = attribute.ActivityHostViewModelType;
            if (hostType != null && !(ActivityStack.Top is IMvxAndroidView top && hostType.IsInstanceOfType(top.ViewModel)))
            {
                await Mvx.Resolve<IMvxNavigationService>().Navigate(hostType);
            }
            var host = ActivityStack.Top ?? throw new InvalidOperationException("No activity to host " + viewType.Name);
            var fragment = (Fragment)Activator.CreateInstance(viewType);
            ((IMvxAndroidView)fragment).ViewModel = viewModel;
            var replaced = host.Fragments.Where(f => f.Id == attribute.FragmentContentId).ToList();
            foreach (var old in replaced)
            {
                host.RemoveFragment(old);
            }
            // The back stack is this presenter's own list: PopBackStack, which
            // MvxActivity.OnBackPressed calls, removes the last shown fragment and adds back the
            // fragments it replaced. MvvmCross instead adds the fragment transaction to Android's
            // FragmentManager back stack.
            if (attribute.AddToBackStack)
            {
                lock (_backStack)
                {
                    _backStack.Add(new BackStackEntry { Host = host, ContainerId = attribute.FragmentContentId, Shown = fragment, Replaced = replaced });
                }
            }
            host.AddFragment(attribute.FragmentContentId, fragment);
            return true;
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var activities = ActivityStack.Activities.Reverse().ToList();
            var activity = activities.FirstOrDefault(a => a is IMvxAndroidView view && view.ViewModel == viewModel);
            if (activity != null)
            {
                activity.Finish();
                return Task.FromResult(true);
            }
            foreach (var host in activities)
            {
                var fragment = host.Fragments.FirstOrDefault(f => f is IMvxAndroidView view && view.ViewModel == viewModel);
                if (fragment != null)
                {
                    RemoveFragment(host, fragment);
                    return Task.FromResult(true);
                }
            }
            return Task.FromResult(false);
        }

        internal bool PopBackStack(Activity host)
        {
            BackStackEntry entry;
            lock (_backStack)
            {
                _backStack.RemoveAll(e => e.Host.IsDestroyed);
                entry = _backStack.LastOrDefault(e => e.Host == host && e.Shown.IsAdded);
            }
            if (entry == null)
            {
                return false;
            }
            RemoveFragment(host, entry.Shown);
            return true;
        }

        private void RemoveFragment(Activity host, Fragment fragment)
        {
            BackStackEntry entry;
            lock (_backStack)
            {
                entry = _backStack.LastOrDefault(e => e.Shown == fragment);
                _backStack.Remove(entry);
            }
            host.RemoveFragment(fragment);
            if (entry != null && !host.IsDestroyed)
            {
                foreach (var previous in entry.Replaced.Where(f => !f.IsAdded))
                {
                    host.AddFragment(entry.ContainerId, previous);
                }
            }
        }

        private Type ViewTypeFor(Type viewModelType)
        {
            lock (_backStack)
            {
                _views ??= ScanViews();
            }
            for (var type = viewModelType; type != null; type = type.BaseType)
            {
                if (_views.TryGetValue(type, out var viewType))
                {
                    return viewType;
                }
            }
            throw new InvalidOperationException("No activity or fragment for " + viewModelType.Name + " in " + _viewAssembly.GetName().Name);
        }

        private Dictionary<Type, Type> ScanViews()
        {
            Type[] types;
            try
            {
                types = _viewAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var views = new Dictionary<Type, Type>();
            foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract))
            {
                for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                {
                    if (baseType.IsGenericType && (baseType.GetGenericTypeDefinition() == typeof(MvxActivity<>) || baseType.GetGenericTypeDefinition() == typeof(MvxFragment<>)))
                    {
                        views.TryAdd(baseType.GetGenericArguments()[0], type);
                        break;
                    }
                }
            }
            return views;
        }
    }
}

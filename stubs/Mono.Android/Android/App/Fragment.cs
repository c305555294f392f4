// Stand-in for Android's Fragment: a part of an activity's screen placed in a container view; its life cycle follows the activity's.
using System;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object
    {
        private LifeState state;
        private ViewGroup container;

        public Activity Activity { get; private set; }

        public Context Context => Activity;

        /// <summary>
        /// This gives null when the fragment is not added, while Android's Fragment.getResources
        /// throws IllegalStateException then.
        /// </summary>
        public Resources Resources => Activity?.Resources;

        public View View { get; private set; }

        public int Id { get; private set; }

        public bool IsAdded => Activity != null;

        public bool HasOptionsMenu { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        internal void Attach(Activity activity, ViewGroup container, int id)
        {
            if (Activity != null)
            {
                throw new InvalidOperationException("Fragment " + GetType().Name + " is already added");
            }
            Activity = activity;
            this.container = container;
            Id = id;
        }

        internal void MoveTo(LifeState target)
        {
            while (Activity != null && state < target)
            {
                LifeState next = state + 1;
                state = next;
                if (next == LifeState.Created)
                {
                    // Saved state is always null here, while Android passes back the bundle from
                    // OnSaveInstanceState when the fragment is re-created.
                    OnCreate(null);
                    View = OnCreateView(Activity.LayoutInflater, container, null);
                    if (View != null)
                    {
                        container.AddView(View);
                        OnViewCreated(View, null);
                    }
                }
                else if (next == LifeState.Started)
                {
                    OnStart();
                }
                else
                {
                    OnResume();
                }
                if (state != next)
                {
                    return;
                }
            }
            while (Activity != null && state > target)
            {
                LifeState next = state - 1;
                state = next;
                if (next == LifeState.Started)
                {
                    OnPause();
                }
                else if (next == LifeState.Created)
                {
                    OnStop();
                }
                else
                {
                    OnDestroyView();
                    if (View != null)
                    {
                        container.RemoveView(View);
                    }
                    View = null;
                    OnDestroy();
                    // Android calls OnDetach between OnDestroy and detaching, a callback this stub
                    // does not have.
                    Activity = null;
                    container = null;
                }
                if (state != next)
                {
                    return;
                }
            }
        }
    }
}

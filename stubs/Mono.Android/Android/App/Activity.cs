// Stand-in for Android's Activity: one screen with its life cycle, content view tree, fragments and options menu.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Activity : Context
    {
        private readonly List<Fragment> fragments = new List<Fragment>();
        private readonly FrameLayout content;
        private LayoutInflater layoutInflater;
        private MenuInflater menuInflater;
        private LifeState state;
        private bool creating;
        private bool stopped;

        public Activity()
        {
            content = new FrameLayout(this);
        }

        public string Title { get; set; }

        public bool IsFinishing { get; internal set; }

        public bool IsDestroyed { get; private set; }

        public LayoutInflater LayoutInflater => layoutInflater ??= new LayoutInflater(this);

        public MenuInflater MenuInflater => menuInflater ??= new MenuInflater();

        public IWindowManager WindowManager { get; } = new WindowManager();

        public IMenu OptionsMenu { get; private set; }

        public IReadOnlyList<Fragment> Fragments
        {
            get
            {
                lock (fragments)
                {
                    return fragments.ToArray();
                }
            }
        }

        public void SetContentView(int layoutResID)
        {
            SetContentView(LayoutInflater.Inflate(layoutResID, null));
        }

        public void SetContentView(View view)
        {
            while (content.ChildCount > 0)
            {
                content.RemoveView(content.GetChildAt(0));
            }
            content.AddView(view);
        }

        public T FindViewById<T>(int id)
            where T : View
        {
            return content.FindViewById<T>(id);
        }

        // The device grants every permission the manifest declares.
        public Content.PM.Permission CheckSelfPermission(string permission)
        {
            // Any name is granted here, declared or not; Android returns Denied for a permission
            // the app does not hold.
            return Content.PM.Permission.Granted;
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // The result arrives inside this call with no prompt; on Android it comes later, after
            // the user answers the dialog.
            OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => CheckSelfPermission(p)).ToArray());
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults)
        {
        }

        public void RunOnUiThread(Action action)
        {
            // The action always runs at once on the calling thread; Android runs it at once only
            // on the UI thread and otherwise posts it there.
            action();
        }

        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            if (!creating)
            {
                ActivityStack.Finish(this);
            }
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void AddFragment(int containerViewId, Fragment fragment)
        {
            // A missing container throws InvalidOperationException here; Android's fragment
            // manager throws IllegalArgumentException.
            var container = FindViewById<View>(containerViewId) as ViewGroup
                ?? throw new InvalidOperationException("No view found for id " + (ResourceTable.NameOf("id", containerViewId) ?? containerViewId.ToString())
                    + " for fragment " + fragment.GetType().Name + " in " + GetType().Name);
            fragment.Attach(this, container, containerViewId);
            fragment.MoveTo(LifeState.Created);
            lock (fragments)
            {
                fragments.Add(fragment);
                fragment.MoveTo(state);
            }
            if (state == LifeState.Resumed)
            {
                InvalidateOptionsMenu();
            }
        }

        public void RemoveFragment(Fragment fragment)
        {
            lock (fragments)
            {
                if (!fragments.Remove(fragment))
                {
                    return;
                }
            }
            fragment.MoveTo(LifeState.Initial);
            if (state == LifeState.Resumed)
            {
                InvalidateOptionsMenu();
            }
        }

        public virtual void InvalidateOptionsMenu()
        {
            // The menu is rebuilt at once and the result of OnCreateOptionsMenu is ignored;
            // Android rebuilds when the menu is next needed, shows none on false and also calls
            // OnPrepareOptionsMenu.
            var menu = new Menu();
            OnCreateOptionsMenu(menu);
            foreach (Fragment fragment in Fragments.Where(f => f.HasOptionsMenu && f.IsAdded))
            {
                fragment.OnCreateOptionsMenu(menu, MenuInflater);
            }
            OptionsMenu = menu;
        }

        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            return OnOptionsItemSelected(item) || Fragments.Any(f => f.HasOptionsMenu && f.IsAdded && f.OnOptionsItemSelected(item));
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual View OnCreateView(string name, Context context, IAttributeSet attrs)
        {
            return null;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void MoveTo(LifeState target)
        {
            lock (ActivityStack.MainThread)
            {
                while (!IsDestroyed && !creating && state < target)
                {
                    LifeState next = state + 1;
                    state = next;
                    if (next == LifeState.Created)
                    {
                        creating = true;
                        try
                        {
                            // The saved state is always null here; Android passes the saved Bundle
                            // when an activity is recreated.
                            OnCreate(null);
                        }
                        finally
                        {
                            creating = false;
                        }
                    }
                    else if (next == LifeState.Started)
                    {
                        if (stopped)
                        {
                            stopped = false;
                            OnRestart();
                        }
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
                    MoveFragments(next);
                    if (next == LifeState.Resumed)
                    {
                        InvalidateOptionsMenu();
                    }
                }
                while (!IsDestroyed && state > target && state > LifeState.Created)
                {
                    LifeState next = state - 1;
                    MoveFragments(next);
                    state = next;
                    if (next == LifeState.Started)
                    {
                        OnPause();
                    }
                    else
                    {
                        stopped = true;
                        OnStop();
                    }
                    if (state != next)
                    {
                        return;
                    }
                }
            }
        }

        internal void Lower(LifeState target)
        {
            if (state > target)
            {
                MoveTo(target);
            }
        }

        internal void Destroy()
        {
            if (IsDestroyed)
            {
                return;
            }
            if (state != LifeState.Initial)
            {
                Lower(LifeState.Created);
                foreach (Fragment fragment in Fragments)
                {
                    RemoveFragment(fragment);
                }
            }
            IsDestroyed = true;
            if (state != LifeState.Initial)
            {
                state = LifeState.Initial;
                OnDestroy();
            }
        }

        private void MoveFragments(LifeState target)
        {
            foreach (Fragment fragment in Fragments)
            {
                fragment.MoveTo(target);
            }
        }
    }
}

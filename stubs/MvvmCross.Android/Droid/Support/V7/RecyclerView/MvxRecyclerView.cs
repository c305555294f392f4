// Stand-in for MvvmCross's MvxRecyclerView: one child view per item, inflated from the item layout (MvxItemTemplate, or the
// MvxTemplateSelector's choice) and bound to that item; tapping a row runs ItemClick with its item (nothing is drawn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    public class MvxRecyclerView : ViewGroup
    {
        private readonly List<IMvxBindingContext> _rowContexts = new List<IMvxBindingContext>();
        private IEnumerable _itemsSource;

        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var template = attrs?.GetAttributeValue(null, "MvxItemTemplate");
            ItemTemplateId = template != null ? context.Resources.GetIdentifier(template, "layout", context.PackageName) : 0;
            var selector = attrs?.GetAttributeValue(null, "MvxTemplateSelector");
            if (selector != null)
            {
                ItemTemplateSelector = (IMvxTemplateSelector)Activator.CreateInstance(Type.GetType(selector, true));
            }
        }

        public int ItemTemplateId { get; set; }

        public IMvxTemplateSelector ItemTemplateSelector { get; set; }

        public IEnumerable ItemsSource
        {
            get
            {
                return _itemsSource;
            }
            set
            {
                if (_itemsSource is INotifyCollectionChanged old)
                {
                    old.CollectionChanged -= OnCollectionChanged;
                }
                _itemsSource = value;
                if (value is INotifyCollectionChanged observed)
                {
                    observed.CollectionChanged += OnCollectionChanged;
                }
                ResetRows();
            }
        }

        public IMvxCommand ItemClick { get; set; }

        public int ScrollPosition { get; private set; }

        public void ScrollToPosition(int position)
        {
            // Only records the position; the real view scrolls to it.
            ScrollPosition = position;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender != _itemsSource)
            {
                return;
            }
            lock (_rowContexts)
            {
                // Only Add and Remove inside the current rows are applied row by row; MvvmCross's
                // adapter also notifies Move and Replace as ranges, where here they rebuild every
                // row.
                if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewStartingIndex <= _rowContexts.Count)
                {
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        AddRow(e.NewItems[i], e.NewStartingIndex + i);
                    }
                    return;
                }
                if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= _rowContexts.Count)
                {
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        RemoveRow(e.OldStartingIndex);
                    }
                    return;
                }
            }
            ResetRows();
        }

        private void ResetRows()
        {
            lock (_rowContexts)
            {
                while (_rowContexts.Count > 0)
                {
                    RemoveRow(0);
                }
                foreach (var item in Snapshot())
                {
                    AddRow(item, _rowContexts.Count);
                }
            }
        }

        // The view models fill their lists from other threads: read the list again if it changed while it was read.
        private List<object> Snapshot()
        {
            while (true)
            {
                try
                {
                    return _itemsSource?.Cast<object>().ToList() ?? new List<object>();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private void AddRow(object item, int position)
        {
            var layoutId = ItemTemplateSelector != null ? ItemTemplateSelector.GetItemLayoutId(ItemTemplateSelector.GetItemViewType(item)) : ItemTemplateId;
            var row = new MvxListItemOwner();
            var view = row.BindingInflate(LayoutInflater.From(Context), layoutId, this, false);
            row.BindingContext.DataContext = item;
            view.Click += (sender, args) =>
            {
                if (ItemClick != null && ItemClick.CanExecute(item))
                {
                    ItemClick.Execute(item);
                }
            };
            _rowContexts.Insert(position, row.BindingContext);
            AddView(view, position);
        }

        private void RemoveRow(int position)
        {
            _rowContexts[position].DataContext = null;
            _rowContexts.RemoveAt(position);
            RemoveViewAt(position);
        }

        private class MvxListItemOwner : IMvxBindingContextOwner
        {
            public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();
        }
    }
}

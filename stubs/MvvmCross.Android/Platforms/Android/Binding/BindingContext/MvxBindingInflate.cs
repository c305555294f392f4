// Stand-in for MvvmCross's binding inflation: inflates a layout and binds each view's MvxBind attribute ("Target Source; ...").
using System.Collections.Generic;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public static class MvxBindingInflateExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, LayoutInflater inflater, int resourceId, ViewGroup root, bool attachToRoot = false)
        {
            var bound = new List<(View View, string Bind)>();
            void Collect(View view, IAttributeSet attributes)
            {
                var bind = attributes?.GetAttributeValue(null, "MvxBind");
                if (!string.IsNullOrEmpty(bind))
                {
                    bound.Add((view, bind));
                }
            }
            LayoutInflater.ViewInflated += Collect;
            View inflated;
            try
            {
                inflated = inflater.Inflate(resourceId, root, attachToRoot);
            }
            finally
            {
                LayoutInflater.ViewInflated -= Collect;
            }
            var context = (MvxBindingContext)owner.BindingContext;
            foreach (var (view, bind) in bound)
            {
                foreach (var description in bind.Split(';'))
                {
                    // Only a target and a source, split at the first space, are read, and a
                    // description without a space is skipped; MvvmCross also parses converters.
                    var parts = description.Trim().Split(' ', 2);
                    if (parts.Length == 2)
                    {
                        context.Bind(view, parts[0], parts[1].Trim());
                    }
                }
            }
            return inflated;
        }
    }
}

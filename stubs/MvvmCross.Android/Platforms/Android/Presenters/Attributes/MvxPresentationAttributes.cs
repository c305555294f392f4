// Stand-in for MvvmCross's Android presentation attributes: how the presenter shows an activity or a fragment.
using System;

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    /// <summary>
    /// Both attributes derive from Attribute directly here, whereas MvvmCross's derive from
    /// MvxBasePresentationAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxActivityPresentationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = 0, bool addToBackStack = false)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
        }

        public Type ActivityHostViewModelType { get; set; }

        public int FragmentContentId { get; set; }

        public bool AddToBackStack { get; set; }

        public bool IsCacheableFragment { get; set; }

        public bool Popbackstack { get; set; }
    }
}

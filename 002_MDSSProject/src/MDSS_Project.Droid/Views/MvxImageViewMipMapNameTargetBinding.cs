/*
 * Binds a mipmap resource name given as a string to an ImageView. It looks the name up in the app
 * package to get a resource id and hands that id to the base drawable binding. Values that are not
 * strings, or names with no mipmap, log a warning and clear the image.
 */
using System;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android.Binding.Target;

namespace MDSS_Project.Droid {
  public class MvxImageViewMipMapNameTargetBinding : MvxImageViewDrawableTargetBinding
  {
    public MvxImageViewMipMapNameTargetBinding(ImageView imageView) : base(imageView)
    {
    }

    public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

    public override Type TargetType => typeof(string);

    protected override void SetValueImpl(object target, object value) {

      ImageView imageView = (ImageView) target;

      // A non-string value cannot be looked up, so the image is cleared rather than left showing
      // an old drawable.
      if (!(value is string))
      {
        MvxBindingLog.Warning(
            "Value '{0}' could not be parsed as a valid string identifier", value);
        imageView.SetImageDrawable(null);
        return;
      }

		var resources = AndroidGlobals.ApplicationContext.Resources;
	  var resourceId = resources.GetIdentifier(value as string, "mipmap", AndroidGlobals.ApplicationContext.PackageName);

      // GetIdentifier returns 0 when no mipmap resource has this name.
      if (resourceId == 0)
      {
        MvxBindingLog.Warning("Value '{0}' was not a known mipmap name", value);
        imageView.SetImageDrawable(null);
        return;
      }

      // The base drawable binding receives the int resource id, not the name.
      base.SetValueImpl(target, resourceId);
    }
  }
}

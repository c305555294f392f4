/*
 * Checks every MvvmCross layout against the view model bound to it, by inflating the layout with a
 * binding context and assigning an uninitialized view model as the data context. Screens are found
 * by reflection as concrete types deriving from BaseMvxActivity<> or BaseFragment<>, whose generic
 * argument is the view model. Cell layouts come from CellTemplateSelector for each concrete
 * BaseCellViewModel type. Console output is captured during inflation, and the test fails on any
 * line containing Unable to bind.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Views;
using MDSS_Project.Droid;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// Every screen layout with its view model, and every row layout with its cell view model, binds members they have.
    /// </summary>
    public class LayoutTests
    {
        /// <summary>
        /// A bare binding context owner, so layouts can be inflated with binding outside any
        /// activity or fragment.
        /// </summary>
        private class Owner : IMvxBindingContextOwner
        {
            public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();
        }

        // Cell view models that no list holds: a base class and two that nothing creates.
        private static readonly Type[] NeverListed = { typeof(MapSettingsBaseCellViewModel), typeof(RouteConditionCellViewModel), typeof(TitleNavigationCellViewModel) };

        [Fact]
        public void EveryLayoutBindsOnlyMembersOfItsViewModel()
        {
            AppDriver.Launch();
            var inflater = LayoutInflater.From(ActivityStack.Top);
            var views = typeof(MainActivity).Assembly.GetTypes().Where(type => !type.IsAbstract && BaseViewModelType(type) != null).ToList();
            var selector = new CellTemplateSelector();
            var cells = typeof(BaseCellViewModel).Assembly.GetTypes().Where(type => !type.IsAbstract && typeof(BaseCellViewModel).IsAssignableFrom(type)).ToList();
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                foreach (var view in views)
                {
                    // The layout id comes from LayoutId or FragmentId, read on an object created
                    // without running its constructor, so no services or lifecycle are needed.
                    var layout = view.GetProperty("LayoutId", BindingFlags.Instance | BindingFlags.NonPublic) ?? view.GetProperty("FragmentId", BindingFlags.Instance | BindingFlags.NonPublic);
                    Inflate(inflater, (int)layout.GetValue(RuntimeHelpers.GetUninitializedObject(view)), RuntimeHelpers.GetUninitializedObject(BaseViewModelType(view)));
                }
                // Cell view models are also created without constructors, since only their type
                // matters for resolving bound member names.
                foreach (var cell in cells.Except(NeverListed).Select(RuntimeHelpers.GetUninitializedObject))
                {
                    Inflate(inflater, selector.GetItemLayoutId(selector.GetItemViewType(cell)), cell);
                }
            }
            finally
            {
                // Restored in finally so a failed inflation does not leave the console redirected.
                Console.SetOut(console);
            }

            // Guards against reflection finding too few screens, which would let the binding check
            // pass with nothing checked.
            Assert.True(views.Count > 25);
            Assert.Empty(log.ToString().Split(Environment.NewLine).Where(line => line.Contains("Unable to bind")));
        }

        private static void Inflate(LayoutInflater inflater, int layout, object viewModel)
        {
            var owner = new Owner();
            owner.BindingInflate(inflater, layout, null);
            // Assigning the data context after inflation makes the bindings resolve their paths
            // against the view model, which is where any binding errors would be written.
            owner.BindingContext.DataContext = viewModel;
        }

        private static Type BaseViewModelType(Type view)
        {
            // Walks up the base types and returns null for a type outside both generic bases,
            // which keeps it out of the screen list.
            for (var type = view; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(BaseMvxActivity<>) || type.GetGenericTypeDefinition() == typeof(BaseFragment<>)))
                {
                    return type.GetGenericArguments()[0];
                }
            }
            return null;
        }
    }
}

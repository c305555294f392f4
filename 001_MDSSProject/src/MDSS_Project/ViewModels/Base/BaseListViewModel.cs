/*
 * Base view models for screens that show lists of cells. BaseListViewModel<TInit> and the
 * non-generic BaseListViewModel hold the same logic. Each has a ListItems setter that keeps
 * IsEmpty in step and a reload command that sets IsRefreshing around ReloadDataAsync. Item
 * selection either navigates from the cell's IViewModelDestination data or hands off to
 * ItemSelectedAsync, and a GetFromApi override suppresses the loading indicator during a refresh.
 * BaseGroupedListViewModel swaps the flat list for CellGrouping lists under the same selection
 * rules, and its generic form builds its parameter from a JSON string before running Initialize.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace MDSS_Project
{
    /// <summary>
    /// Generic list base whose TInit parameter type is passed on to BaseViewModel&lt;TInit&gt;.
    /// Subclasses change behavior by overriding the virtual flags and hooks below.
    /// </summary>
    public abstract class BaseListViewModel<TInit> : BaseViewModel<TInit>
    {
        private bool _isRefreshing;
        private bool _isEmpty;

        public BaseListViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatesServices) : base(logProvider, navigationService, aggregatesServices)
        {
            // Selection is wired once here; the command sends every tapped cell to
            // DoSelectItemAsync.
            this.ItemSelectedCommand = new MvxAsyncCommand<BaseCellViewModel>(this.DoSelectItemAsync);
        }

        //Items

        private MvxObservableCollection<BaseCellViewModel> _listItems { get; set; }
        /// <summary>
        /// Replacing the collection raises a change notification and recomputes IsEmpty, which is
        /// true for null or for a collection with no items. Adding or removing items in place
        /// doesn't go through this setter, so IsEmpty isn't recomputed then.
        /// </summary>
        public virtual MvxObservableCollection<BaseCellViewModel> ListItems
        {
            get { return this._listItems; }
            set
            {
                this._listItems = value;

                RaisePropertyChanged(() => ListItems);

                IsEmpty = this._listItems == null || !this._listItems.Any();
            }
        }


        /// <summary>
        /// SetProperty raises a change notification only when the value actually differs.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return this._isRefreshing;
            }
            set
            {
                this.SetProperty(ref this._isRefreshing, value);
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this._isEmpty;
            }
            set
            {
                this.SetProperty(ref this._isEmpty, value);
            }
        }

        // Commands and Options

        public virtual IMvxAsyncCommand<BaseCellViewModel> ItemSelectedCommand { get; private set; }

        /// <summary>
        /// A new command is built on each read, and it can run only while SupportPullRefresh is
        /// true.
        /// </summary>
        public IMvxCommand ReloadCommand
        {
            get
            {
                return new MvxAsyncCommand(
                    this.DoReloadDataAsync, () => SupportPullRefresh);
            }
        }

        public virtual string BusyMessage => "Reloading data";
        public virtual bool SupportPullRefresh => true;
        /// <summary>
        /// When false, which is the default, selection does nothing beyond the navigation rules in
        /// DoSelectItemAsync.
        /// </summary>
        public virtual bool HandleSelection => false;

        /// <summary>
        /// When false, cell navigation data is ignored and only the HandleSelection path can act.
        /// </summary>
        public virtual bool HandleNavigation => true;

        /// <summary>
        /// Hook for subclasses, called only when HandleSelection is true; the default completes at
        /// once.
        /// </summary>
        public virtual Task ItemSelectedAsync(BaseCellViewModel item)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Hook run by the reload command; the default does no work.
        /// </summary>
        protected virtual Task ReloadDataAsync()
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Navigation runs only if HandleNavigation is on and the cell implements
        /// IViewModelDestination, has ShouldNavigate set and names a destination. With no parameter
        /// and no custom action, it navigates by type. With a custom action, it calls that action
        /// instead of the navigation service. With only a parameter, it navigates with that
        /// parameter. After a custom action the method falls through to the HandleSelection check,
        /// so ItemSelectedAsync can also run; the two navigate branches return without reaching it.
        /// </summary>
        private Task DoSelectItemAsync(BaseCellViewModel item)
        {
            if (this.HandleNavigation && item is IViewModelDestination &&
                ((IViewModelDestination)item).ShouldNavigate &&
                ((IViewModelDestination)item).ViewModelDestination != null)
            {
                // If item has navigation property, go there, else stay here
                if (((IViewModelDestination)item).ParameterValue == null && ((IViewModelDestination)item).NavigationAction == null)
                {
                    return NavigationService.Navigate(((IViewModelDestination)item).ViewModelDestination);
                }
                else
                {
                    // If item has a custom navigation lambda, use that instead
                    if (((IViewModelDestination)item).NavigationAction != null)
                    {
                        ((IViewModelDestination)item).NavigationAction(((IViewModelDestination)item));
                    }
                    else
                    {
                        return NavigationService.Navigate(((IViewModelDestination)item).ViewModelDestination, ((IViewModelDestination)item).ParameterValue);
                    }
                }

            }

            if (!this.HandleSelection) return Task.CompletedTask;

            return this.ItemSelectedAsync(item);
        }

        /// <summary>
        /// IsRefreshing stays true for the whole reload, and GetFromApi reads it to decide whether
        /// to hide its indicator.
        /// </summary>
        private async Task DoReloadDataAsync()
        {
            this.IsRefreshing = true;

            await this.ReloadDataAsync();

            this.IsRefreshing = false;
        }

        /// <summary>
        /// Can only turn the loading indicator off: if one was requested while a refresh is under
        /// way, it's dropped. Otherwise the arguments pass to the base unchanged.
        /// </summary>
        protected override Task GetFromApi(Func<Task> action, Func<Task> onTryAgain = null, bool showLoadingIndicator = true, string memberName = "", bool hideIndicatorOnFinish = true)
        {
            if (showLoadingIndicator) { showLoadingIndicator = !this.IsRefreshing; }
            return base.GetFromApi(action, onTryAgain, showLoadingIndicator, memberName, hideIndicatorOnFinish);
        }

        /// <summary>
        /// Returns default(TInit), which is null for reference types such as JObject.
        /// </summary>
        protected virtual TInit ReconstructModel() { return default(TInit); }
    }

    /// <summary>
    /// Same list behavior as the generic class above, for view models without a typed parameter.
    /// </summary>
    public class BaseListViewModel : BaseViewModel
    {
        private bool _isRefreshing;
        private bool _isEmpty;

        public BaseListViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatesServices) : base(logProvider, navigationService, aggregatesServices)
        {
            this.ItemSelectedCommand = new MvxAsyncCommand<BaseCellViewModel>(this.DoSelectItemAsync);
        }

        //Items

        private MvxObservableCollection<BaseCellViewModel> _listItems { get; set; }
        public virtual MvxObservableCollection<BaseCellViewModel> ListItems
        {
            get { return this._listItems; }
            set
            {
                this._listItems = value;

                RaisePropertyChanged(() => ListItems);

                IsEmpty = this._listItems == null || !this._listItems.Any();
            }
        }


        public bool IsRefreshing
        {
            get
            {
                return this._isRefreshing;
            }
            set
            {
                this.SetProperty(ref this._isRefreshing, value);
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this._isEmpty;
            }
            set
            {
                this.SetProperty(ref this._isEmpty, value);
            }
        }

        // Commands and Options

        public virtual IMvxAsyncCommand<BaseCellViewModel> ItemSelectedCommand { get; private set; }

        public IMvxCommand ReloadCommand
        {
            get
            {
                return new MvxAsyncCommand(
                    this.DoReloadDataAsync, () => SupportPullRefresh);
            }
        }

        public virtual string BusyMessage => "Reloading data";
        public virtual bool SupportPullRefresh => true;
        public virtual bool HandleSelection => false;

        public virtual bool HandleNavigation => true;

        public virtual Task ItemSelectedAsync(BaseCellViewModel item)
        {
            return Task.FromResult(0);
        }

        protected virtual Task ReloadDataAsync()
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Same navigation-then-selection rules as in BaseListViewModel&lt;TInit&gt;.
        /// </summary>
        private Task DoSelectItemAsync(BaseCellViewModel item)
        {
            if (this.HandleNavigation && item is IViewModelDestination &&
                ((IViewModelDestination)item).ShouldNavigate &&
                ((IViewModelDestination)item).ViewModelDestination != null)
            {
                // If item has navigation property, go there, else stay here
                if (((IViewModelDestination)item).ParameterValue == null && ((IViewModelDestination)item).NavigationAction == null)
                {
                    return NavigationService.Navigate(((IViewModelDestination)item).ViewModelDestination);
                }
                else
                {
                    // If item has a custom navigation lambda, use that instead
                    if (((IViewModelDestination)item).NavigationAction != null)
                    {
                        ((IViewModelDestination)item).NavigationAction(((IViewModelDestination)item));
                    }
                    else
                    {
                        return NavigationService.Navigate(((IViewModelDestination)item).ViewModelDestination, ((IViewModelDestination)item).ParameterValue);
                    }
                }

            }

            if (!this.HandleSelection) return Task.CompletedTask;

            return this.ItemSelectedAsync(item);
        }

        private async Task DoReloadDataAsync()
        {
            this.IsRefreshing = true;

            await this.ReloadDataAsync();

            this.IsRefreshing = false;
        }

        /// <summary>
        /// Same indicator rule as the generic class: an active refresh suppresses the loading
        /// indicator.
        /// </summary>
        protected override Task GetFromApi(Func<Task> action, Func<Task> onTryAgain = null, bool showLoadingIndicator = true, string memberName = "", bool hideIndicatorOnFinish = true)
        {
            if (showLoadingIndicator) { showLoadingIndicator = !this.IsRefreshing; }
            return base.GetFromApi(action, onTryAgain, showLoadingIndicator, memberName, hideIndicatorOnFinish);
        }
    }

    // List Views with cell grouping

    /// <summary>
    /// Base Grouped ListViewModel should be used for View Models that will show lists of cells. Very simmilar base to BaseListViewModel, but will allow grouping cells
    /// </summary>
    public class BaseGroupedListViewModel : BaseListViewModel
    {
        /// <summary>
        /// Created lazily by the ItemSelectedCommand getter and reused afterwards.
        /// </summary>
        private MvxAsyncCommand<BaseCellViewModel> _itemSelectedCommand;

        public BaseGroupedListViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatesServices)
            : base(logProvider, navigationService, aggregatesServices)
        {
        }

        /// <summary>
        /// Reads go through this override. It builds its command on first access, bound to this
        /// class's own DoSelectItemAsync, and returns the same instance afterwards.
        /// </summary>
        public override IMvxAsyncCommand<BaseCellViewModel> ItemSelectedCommand
        {
            get
            {
                _itemSelectedCommand = _itemSelectedCommand ?? new MvxAsyncCommand<BaseCellViewModel>(this.DoSelectItemAsync);
                return _itemSelectedCommand;
            }
        }
        // Items

        private ObservableCollection<CellGrouping> _listItems { get; set; }
        /// <summary>
        /// Holds CellGrouping lists instead of the flat list and hides the base ListItems. Unlike
        /// the base setter, it doesn't update IsEmpty.
        /// </summary>
        public ObservableCollection<CellGrouping> ListItems
        {
            get { return this._listItems; }
            set
            {
                this._listItems = value;

                RaisePropertyChanged(() => ListItems);
            }
        }

        /// <summary>
        /// The base method is private, so the grouped class repeats the same rules: destination
        /// navigation first, then ItemSelectedAsync when HandleSelection is true.
        /// </summary>
        private Task DoSelectItemAsync(BaseCellViewModel item)
        {
            if (this.HandleNavigation && item is IViewModelDestination &&
                ((IViewModelDestination)item).ShouldNavigate &&
                ((IViewModelDestination)item).ViewModelDestination != null)
            {
                // If item has navigation property, go there, else stay here
                if (((IViewModelDestination)item).ParameterValue == null && ((IViewModelDestination)item).NavigationAction == null)
                {
                    return NavigationService.Navigate(((IViewModelDestination)item).ViewModelDestination);
                }
                else
                {
                    // If item has a custom navigation lambda, use that instead
                    if (((IViewModelDestination)item).NavigationAction != null)
                    {
                        ((IViewModelDestination)item).NavigationAction(((IViewModelDestination)item));
                    }
                    else
                    {
                        return NavigationService.Navigate(((IViewModelDestination)item).ViewModelDestination, ((IViewModelDestination)item).ParameterValue);
                    }
                }

            }

            if (!this.HandleSelection) return Task.CompletedTask;

            return this.ItemSelectedAsync(item);
        }
    }
    /// <summary>
    /// Base grouped ListViewModel should be used for View Models that will show lists of cells but expect a JSON object for the initial loading of cells
    /// </summary>
    public abstract class BaseGroupedListViewModel<TInit> : BaseGroupedListViewModel, IMvxViewModel<TInit>
    {
        /// <summary>
        /// Set only by Init; it stays default until a non-empty string is given.
        /// </summary>
        private TInit _parameter;
        /// <summary>
        /// Subclasses receive the decoded parameter here before Initialize runs.
        /// </summary>
        public abstract void Prepare(TInit parameter);

        protected TInit Parameter
        {
            get { return this._parameter; }
        }

        public BaseGroupedListViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        { }

        /// <summary>
        /// Decodes the JSON string into TInit, stores it, calls Prepare and then awaits Initialize,
        /// in that order so Initialize can read Parameter. A null or empty string skips all three
        /// steps. Text that JsonConvert can't parse makes it throw before anything is stored.
        /// </summary>
        public async Task Init(string parameter)
        {
            if (!string.IsNullOrEmpty(parameter))
            {
                TInit p = JsonConvert.DeserializeObject<TInit>(parameter);
                _parameter = p;
                Prepare(_parameter);
                await this.Initialize();
            }
        }
    }
}

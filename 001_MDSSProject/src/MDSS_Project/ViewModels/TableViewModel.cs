/*
 * Loads the data behind a table screen of one of four kinds, chosen by the navigation parameter.
 * Initialize first sets TableViewListener to the matching data-source service. It then starts that
 * service's load through GetFromApi and sets IsLoaded only after the load finishes, so a bound
 * view can tell when data is ready. Any other kind leaves the listener unset and falls back to the
 * base Initialize.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Acr.UserDialogs;
using MvvmCross.ViewModels;

namespace MDSS_Project
{
	public class TableViewModel : BaseViewModel<TableViewModelParameter>
	{
		public IMDSSTableViewListener TableViewListener;

		private bool _isLoaded;
		public bool IsLoaded { 
			get {
				return this._isLoaded;
			}
			set {
				this._isLoaded = value;
				RaisePropertyChanged(() => IsLoaded);
			}
		}

		public TableViewModel(
			IMvxLogProvider logProvider, 
			IMvxNavigationService navigationService,
			IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
		{

		}

		public override Task Initialize()
		{
			switch (Parameter.Type)
			{
				case TableViewType.RouteView:
					TableViewListener = RouteViewDataSourceService;

					return GetFromApi(
						async () => 
						{
							await RouteViewDataSourceService.LoadRouteViewData(Parameter.SegmentIdent, Parameter.Tile);
							IsLoaded = true;
						}, 
						null, 
						true
					);

				case TableViewType.Metar:
					TableViewListener = METARDataSourceService;

					return GetFromApi(
						async () => 
						{
							await METARDataSourceService.LoadMETARData(Parameter.Guids);
							IsLoaded = true;
						},
						null,
						true
					);

				case TableViewType.Rwis:
					TableViewListener = RWISDataSourceService;

					return GetFromApi(
						async () => 
						{
							await RWISDataSourceService.LoadRWISData(Parameter.Guids, Parameter.Site);
							IsLoaded = true;
						},
						null,
						true
					);

                case TableViewType.CyneDor:
                    TableViewListener = CyneDorDataSourceService;

					// Here SegmentIdent carries two comma-separated numbers, parsed with the
					// invariant culture so a period is always the decimal mark; for example
					// "44.5,-93.25" gives 44.5 and -93.25. Fewer than two parts throws, and so
					// does non-numeric text.
					return GetFromApi(
						async () => {
							string[] parts = Parameter.SegmentIdent.Split(',');
							await CyneDorDataSourceService.LoadData(float.Parse(parts[0], CultureInfo.InvariantCulture), 
					                                               float.Parse(parts[1], CultureInfo.InvariantCulture));
							IsLoaded = true;
						   },
						null,
						true
					);

				default:
					return base.Initialize();
			}
		}

		/// <summary>
		/// Shows the tooltip text in an alert and completes when the user dismisses it.
		/// </summary>
		public async Task DisplayTooltip(string tooltip)
		{
			await UserDialogs.AlertAsync(tooltip);
		}

	}
}

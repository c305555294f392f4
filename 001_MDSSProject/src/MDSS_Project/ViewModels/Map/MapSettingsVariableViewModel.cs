/*
 * Lists the METAR or RWIS variables, chosen by Parameter, as check rows and marks those matching
 * the selection stored in CommonService. GetItems builds one row per service record and remembers
 * the matching row. ItemSelectedAsync writes a tapped row's fields back to CommonService and moves
 * the "X" from the remembered row to the tapped one. Because Initialize loads the list at once,
 * Parameter must be set by then.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
	public class MapSettingsVariableViewModel : BaseListViewModel<string>
	{
		public override bool HandleSelection { get { return true; } }

        /// <summary>
        /// Row that carries the "X"; null until a matching row is built or a row is tapped. If
        /// several rows match in GetItems, the last one is kept.
        /// </summary>
        MapSettingsCheckCellViewModel SelectedVariableModel;

        public MapSettingsVariableViewModel(
			IMvxLogProvider logProvider,
			IMvxNavigationService navigationService,
			IAggregatedService aggregatedService
		) : base(logProvider, navigationService, aggregatedService)
		{
        }

		public override void Prepare()
        {
            base.Prepare();
        }

		public override Task Initialize()
		{
            return ReloadDataAsync();
        }

        protected override async Task ReloadDataAsync()
        {
            GetItems();
        }

		private void GetItems()
		{
            List<Dictionary<string, string>> variables = null;
            // For any Parameter other than "metar" or "rwis", variables stays null and the method
            // returns without replacing ListItems.
            if (Parameter.Equals("metar"))
            {
                variables = MDSS_Project.METARService.MetarVariables;
            }
			else if(Parameter.Equals("rwis"))
            {
                variables = MDSS_Project.RWISService.RwisVariables;
			}

            if (variables == null)
            {
                return;
            }

			List<BaseCellViewModel> ret = new List<BaseCellViewModel>();
			foreach(Dictionary<string, string> rec in variables)
			{
				bool isChecked = false;
				if (Parameter.Equals("metar"))
				{
					isChecked = CommonService.MetarVariable.Equals(rec["variable"]);
				}
				else if (Parameter.Equals("rwis"))
				{
					// An RWIS row matches when variable and type both equal the stored values and,
					// if it has a surface_type, that matches too; a row without one skips that
					// test.
					isChecked = CommonService.RwisVariable.Equals(rec["variable"]) &&
								CommonService.RwisType.Equals(rec["type"]) && 
								(rec.ContainsKey("surface_type") ? rec["surface_type"].Equals(CommonService.RwisSurfaceType) : true);
				}

                // Copies the record's fields so ItemSelectedAsync can write them back later;
                // surface_type is added only when the record has it.
                JObject data = new JObject();
                data["variable"] = rec["variable"];
                data["type"] = rec["type"];
                if (rec.ContainsKey("surface_type"))
                {
                    data["surface_type"] = rec["surface_type"];
                }
                data["pretty"] = rec["pretty"];
				MapSettingsCheckCellViewModel item = new MapSettingsCheckCellViewModel(rec["pretty"], data, isChecked ? "X" : null);
                if (isChecked)
                {
                    SelectedVariableModel = item;
                }
                ret.Add(item);
            }

			ListItems = new MvxObservableCollection<BaseCellViewModel>(ret);
		}

		public override Task ItemSelectedAsync(BaseCellViewModel cell)
		{
			// cell is one that was selected...
			MapSettingsCheckCellViewModel temp = (MapSettingsCheckCellViewModel)cell;

            // Tapping the row that already has the mark changes nothing.
            if (SelectedVariableModel != temp)
            {
				JObject rec = temp.Data;

                if (Parameter.Equals("metar"))
                {
                    CommonService.MetarVariable = (string)rec["variable"];
                }
                else if (Parameter.Equals("rwis"))
                {
                    CommonService.RwisVariable = (string)rec["variable"];
                    CommonService.RwisType = (string)rec["type"];
                    // A row built without surface_type has no such key, so the stored surface type
                    // becomes null.
                    CommonService.RwisSurfaceType = (string)rec["surface_type"];
				}

                // Clearing the old mark first leaves the tapped row as the only one this method
                // marks.
                if (SelectedVariableModel != null)
                {
                    SelectedVariableModel.Checked = null;
                }
                temp.Checked = "X";
                SelectedVariableModel = temp;
            }
			
			return Task.CompletedTask;
		}
	}
}

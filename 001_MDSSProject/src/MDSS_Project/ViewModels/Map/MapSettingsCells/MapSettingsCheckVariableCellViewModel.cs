/*
 * A list row with an on/off state and a variable name, whose command reports this row's "type"
 * field to a callback from the creator.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
	public class MapSettingsCheckVariableCellViewModel : MapSettingsBaseCellViewModel
	{
		private bool _on;
		private string _variable;

		public bool On
		{
			get { return _on; }
			set { _on = value; RaisePropertyChanged(() => On); }
		}

		public string Variable
		{
			get { return _variable; }
			set { _variable = value; RaisePropertyChanged(() => Variable); }
		}

		public JObject Parameter { get; private set; }

		public IMvxCommand<string> SelectVariableCommand { get; private set; }

		public MapSettingsCheckVariableCellViewModel(string title, JObject data, bool on, string variable, Action<string> variableSelectedAction) : base(title, data)
		{
			On = on;
			Variable = variable;

			// Whatever argument the view passes, the callback gets the "type" value from Data, so
			// Data must hold a "type" key.
			SelectVariableCommand = new MvxCommand<string>((arg1) =>
			{
                variableSelectedAction.Invoke((string)Data["type"]);
			});
        }
    }
}

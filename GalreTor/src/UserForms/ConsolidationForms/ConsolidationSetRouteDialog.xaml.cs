/*
 * Lets the user pick a carrier route for a consolidation. The constructor looks up the origin and
 * destination places by scope and ID and passes them to consolidationSetRouteCtrl. The button
 * validates the control, sends the chosen route's fields, the carrier bill ID, the user and the
 * selected shipper to ConsolidationModel.SelectRoute, and then fills ExecuteMessage and
 * IsConsolidationSetRoute before closing, so the opener's Closed handler can read them.
 */
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;
using System.Windows;

namespace GalreTor.UserForms.ConsolidationForms
{
	/// <summary>
	/// Логика взаимодействия для ConsolidationSetRouteDialog.xaml
	/// </summary>
	public partial class ConsolidationSetRouteDialog : Window
	{
		protected User CurrentUser = null;
		protected Consolidation CurrentConsolidation = null;
		
		
		/// <summary>
		/// Read by the opener after Closed. It stays null, and IsConsolidationSetRoute stays false,
		/// when the window is closed without saving.
		/// </summary>
		public string ExecuteMessage = null;
		public bool IsConsolidationSetRoute = false;

        public ConsolidationSetRouteDialog(Consolidation cObj, User uObj)
		{
			InitializeComponent();

			this.CurrentConsolidation = cObj;
			this.CurrentUser = uObj;

			

			this.Title += " для консолидации №:" + cObj.ID;

			Place placeFrom = null;

			// If the scope is none of the three cases, placeFrom stays null and is passed to Init
			// as null; the same applies to placeTo below.
			switch (cObj.PlaceFromScope)
			{
				case RegionsBindingScope.Country:
					placeFrom = CountryManager.GetById(cObj.PlaceFromID, true);
					break;

				case RegionsBindingScope.Region:
					placeFrom = RegionManager.GetById(cObj.PlaceFromID, true);
					break;

				case RegionsBindingScope.City:
					placeFrom = CityManager.GetById(cObj.PlaceFromID, true);
					break;
			}


			Place placeTo = null;

			switch (cObj.PlaceToScope)
			{
				case RegionsBindingScope.Country:
					placeTo = CountryManager.GetById(cObj.PlaceToID, true);
					break;

				case RegionsBindingScope.Region:
					placeTo = RegionManager.GetById(cObj.PlaceToID, true);
					break;

				case RegionsBindingScope.City:
					placeTo = CityManager.GetById(cObj.PlaceToID, true);
					break;
			}

			this.consolidationSetRouteCtrl.Init(placeFrom, placeTo);

		}

		private void buttonDoSetRoute_Click(object sender, RoutedEventArgs e)
		{
			this.consolidationSetRouteCtrl.ForceValidate();

			// When validation fails, the dialog stays open and nothing is saved.
			if(!this.consolidationSetRouteCtrl.DataFields.IsError)
			{
				CarrierRoutes selectedRoute = this.consolidationSetRouteCtrl.SelectedRoute;
				int senderID = (this.consolidationSetRouteCtrl.comboBoxAvaliableShippers.SelectedItem as Contragent).ID;

				ConsolidationModel.SelectRoute(
				this.CurrentConsolidation,
				selectedRoute.ContragentID,
				selectedRoute.RouteTypeID,
				selectedRoute.DeliveryTimeMin,
				selectedRoute.DeliveryTimeMax,
				selectedRoute.MinWeight,
				selectedRoute.MinWeightPrice,
				selectedRoute.Step,
				selectedRoute.StepPrice,
				this.consolidationSetRouteCtrl.CarrierBillID,
				CurrentUser.UserID, 
				senderID);

				ExecuteMessage = "Консолидации № " + CurrentConsolidation.ID + " назначен перевозчик.";

				// Set before Close, because the opener's Closed handler reads the flag during
				// Close.
				IsConsolidationSetRoute = true;

				Close();
				
			}
			
		}
	}
}

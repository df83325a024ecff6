/*
 * Gathers consolidations by number into a list and assigns one carrier route, shipper and carrier
 * bill number to all of them at once. DoAddConsolidation accepts a number only if it parses, the
 * consolidation exists, its status allows SelectRoute, it is not already listed, and its from and
 * to places match those of the first listed consolidation. The first accepted consolidation also
 * initialises consolidationSetRouteCtrl with its places. buttonDoSetRoute_Click validates that
 * control, calls ConsolidationModel.SelectRoute for each listed consolidation, then clears the
 * list and asks the host through RefreshJournals to refresh the consolidation journal.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DaltaNia.Data;
using DaltaNia.Manager;
using DaltaNia.Model;

namespace GalreTor.UserControls.ConsolidationControls
{
    /// <summary>
    /// Interaction logic for ConsolidationSetRouteMass.xaml
    /// </summary>
    public partial class ConsolidationSetRouteMass : UserControl
    {
        public User CurrentUser;
        public EventHandler OnWriteToOperationsJournal;
        /// <summary>
        /// Called with "ConsolidationJournal" once the route has been set.
        /// </summary>
        public RefreshJournalsDelegate RefreshJournals;
        protected MainWindow ParentWindow;

        /// <summary>
        /// All listed consolidations go the same way: the first one fixes the places the carrier
        /// routes are chosen for.
        /// </summary>
        protected List<Consolidation> AddedConsolidations = new List<Consolidation>();

        public delegate void RefreshJournalsDelegate(string targetContentId = null);

        public ConsolidationSetRouteMass(User uObj, RefreshJournalsDelegate refreshJournalsFunction, MainWindow parentWindow)
        {
            InitializeComponent();
            CurrentUser = uObj;
            RefreshJournals = refreshJournalsFunction;
            ParentWindow = parentWindow;
        }

        private void WriteToOperationsJournal(string message)
        {
            if (OnWriteToOperationsJournal != null)
            {
                OnWriteToOperationsJournal(this, new WriteToOperationsJournalEventArgs("Масс. назначение перевозчика: " + message));
            }
        }

        /// <summary>
        /// Resolves a place by its scope, as ConsolidationSetRouteDialog does.
        /// </summary>
        protected Place GetPlace(int placeId, RegionsBindingScope placeScope)
        {
            // Any scope other than Country or Region is looked up as a city.
            switch (placeScope)
            {
                case RegionsBindingScope.Country:
                    return CountryManager.GetById(placeId, true);
                case RegionsBindingScope.Region:
                    return RegionManager.GetById(placeId, true);
                default:
                    return CityManager.GetById(placeId, true);
            }
        }

        private void textBoxConsolidationID_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DoAddConsolidation();
            }
        }

        private void buttonDoAddConsolidation_Click(object sender, RoutedEventArgs e)
        {
            DoAddConsolidation();
        }

        protected void DoAddConsolidation()
        {
            int id;
            // Blank or non-numeric input only shows a prompt; the text is left for the user to
            // correct.
            if (!int.TryParse(textBoxConsolidationID.Text.Trim(), out id))
            {
                MessageBox.Show("Введите номер консолидации");
                return;
            }
            Consolidation cObj = ConsolidationModel.GetByID(id);
            if (cObj == null)
            {
                MessageBox.Show("Консолидация с номером " + id + " не найдена");
            }
            else if (!ConsolidationModel.CheckPossibleAction(cObj, ConsolidationAvaliableActions.SelectRoute))
            {
                MessageBox.Show("Консолидации со статусом " + cObj.StatusName + " нельзя назначить перевозчика");
            }
            else if (AddedConsolidations.Find(p => p.ID == cObj.ID) != null)
            {
                MessageBox.Show("Консолидация с номером " + cObj.ID + " уже добавлена");
            }
            else if (AddedConsolidations.Count > 0 && (AddedConsolidations[0].PlaceFromID != cObj.PlaceFromID || AddedConsolidations[0].PlaceFromScope != cObj.PlaceFromScope
                || AddedConsolidations[0].PlaceToID != cObj.PlaceToID || AddedConsolidations[0].PlaceToScope != cObj.PlaceToScope))
            {
                MessageBox.Show("Консолидация № " + cObj.ID + " следует по другому маршруту (" + cObj.PlaceFromName + " - " + cObj.PlaceToName + ")");
            }
            else
            {
                // The control is initialised only while the list is empty; if every row is
                // removed, the next consolidation added initialises it again with its own places.
                if (AddedConsolidations.Count == 0)
                {
                    consolidationSetRouteCtrl.Init(GetPlace(cObj.PlaceFromID, cObj.PlaceFromScope), GetPlace(cObj.PlaceToID, cObj.PlaceToScope));
                }
                AddedConsolidations.Add(cObj);
                // A new array is assigned so the grid rebinds; assigning the same list instance
                // again would not change ItemsSource.
                dataGridConsolidations.ItemsSource = AddedConsolidations.ToArray();
                textBoxConsolidationID.Text = string.Empty;
                // The box is cleared and refocused so the next number can be typed and entered
                // with Return.
                textBoxConsolidationID.Focus();
            }
        }

        private void dataGridConsolidationsContextMenu_Delete_Click(object sender, RoutedEventArgs e)
        {
            Consolidation cObj = dataGridConsolidations.SelectedItem as Consolidation;
            if (cObj != null)
            {
                // Removed by reference; the selected row is the same object that the list holds.
                AddedConsolidations.Remove(cObj);
                dataGridConsolidations.ItemsSource = AddedConsolidations.ToArray();
            }
        }

        /// <summary>
        /// Sets the chosen route, shipper and carrier bill number on every listed consolidation, as
        /// ConsolidationSetRouteDialog does for one.
        /// </summary>
        private void buttonDoSetRoute_Click(object sender, RoutedEventArgs e)
        {
            if (AddedConsolidations.Count == 0)
            {
                MessageBox.Show("Добавьте хотя бы одну консолидацию");
                return;
            }
            // ForceValidate runs before IsError is read; on an error nothing is saved and the list
            // is kept.
            consolidationSetRouteCtrl.ForceValidate();
            if (consolidationSetRouteCtrl.DataFields.IsError)
            {
                return;
            }
            // The chosen route's contragent, type, delivery times, weight and step prices are
            // passed to SelectRoute for every consolidation.
            CarrierRoutes route = consolidationSetRouteCtrl.SelectedRoute;
            int shipperId = (consolidationSetRouteCtrl.comboBoxAvaliableShippers.SelectedItem as Contragent).ID;
            foreach (Consolidation cObj in AddedConsolidations)
            {
                // Each consolidation is saved in its own call, with the same route, carrier bill
                // number, user and shipper.
                ConsolidationModel.SelectRoute(cObj, route.ContragentID, route.RouteTypeID, route.DeliveryTimeMin, route.DeliveryTimeMax,
                    route.MinWeight, route.MinWeightPrice, route.Step, route.StepPrice, consolidationSetRouteCtrl.CarrierBillID, CurrentUser.UserID, shipperId);
            }
            WriteToOperationsJournal("Перевозчик назначен консолидациям: " + AddedConsolidations.Count);
            MessageBox.Show("Перевозчик назначен");
            // After clearing, the next consolidation added initialises the route control again.
            AddedConsolidations.Clear();
            dataGridConsolidations.ItemsSource = AddedConsolidations.ToArray();
            RefreshJournals("ConsolidationJournal");
        }
    }
}

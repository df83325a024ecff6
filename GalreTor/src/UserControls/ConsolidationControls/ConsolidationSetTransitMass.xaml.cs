/*
 * Gathers consolidations by number into a list and sends them all at once. DoAddConsolidation
 * accepts a number only if it parses, the consolidation exists, its status allows SetTransit and
 * it is not already listed; places are not compared, so consolidations on different routes can be
 * sent together. After the user confirms, buttonDoSetTransit_Click stamps each consolidation with
 * the current time, sets the "transit" status, clears the list and asks the host through
 * RefreshJournals to refresh the consolidation journal.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DaltaNia.Data;
using DaltaNia.Model;

namespace GalreTor.UserControls.ConsolidationControls
{
    /// <summary>
    /// Interaction logic for ConsolidationSetTransitMass.xaml
    /// </summary>
    public partial class ConsolidationSetTransitMass : UserControl
    {
        public User CurrentUser;
        public EventHandler OnWriteToOperationsJournal;
        public RefreshJournalsDelegate RefreshJournals;
        protected MainWindow ParentWindow;

        /// <summary>
        /// Consolidations waiting to be sent; emptied after each send.
        /// </summary>
        protected List<Consolidation> AddedConsolidations = new List<Consolidation>();

        /// <summary>
        /// The default null target is replaced here by "ConsolidationJournal" when the control
        /// calls it.
        /// </summary>
        public delegate void RefreshJournalsDelegate(string targetContentId = null);

        public ConsolidationSetTransitMass(User uObj, RefreshJournalsDelegate refreshJournalsFunction, MainWindow parentWindow)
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
                OnWriteToOperationsJournal(this, new WriteToOperationsJournalEventArgs("Масс. отправка консолидаций: " + message));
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

        /// <summary>
        /// Only consolidations whose status allows sending are listed, each once.
        /// </summary>
        protected void DoAddConsolidation()
        {
            int id;
            // Blank or non-numeric input only shows a prompt and keeps the text.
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
            else if (!ConsolidationModel.CheckPossibleAction(cObj, ConsolidationAvaliableActions.SetTransit))
            {
                MessageBox.Show("Консолидация со статусом " + cObj.StatusName + " не может быть отправлена");
            }
            else if (AddedConsolidations.Find(p => p.ID == cObj.ID) != null)
            {
                MessageBox.Show("Консолидация с номером " + cObj.ID + " уже добавлена");
            }
            else
            {
                AddedConsolidations.Add(cObj);
                // A new array is assigned so the grid rebinds; assigning the same list instance
                // again would not change ItemsSource.
                dataGridConsolidations.ItemsSource = AddedConsolidations.ToArray();
                textBoxConsolidationID.Text = string.Empty;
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
        /// Sends every listed consolidation the way the journal's "Отправить" does: transit time
        /// now, status "transit".
        /// </summary>
        private void buttonDoSetTransit_Click(object sender, RoutedEventArgs e)
        {
            if (AddedConsolidations.Count == 0)
            {
                MessageBox.Show("Добавьте хотя бы одну консолидацию");
                return;
            }
            // Any answer other than Yes, including closing the box, cancels the send with the list
            // unchanged.
            if (MessageBox.Show("Вы уверены, что хотите выполнить операцию \"Отправить\"? Будет изменен статус консолидаций.", "Требуется подтверждение", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }
            // The status is looked up once, and the same object is used for every consolidation.
            Status status = StatusModel.GetByArticul("transit", StatusScope.Consolidation);
            foreach (Consolidation cObj in AddedConsolidations)
            {
                // The time is set on the object just before it is passed to SetStatus; each
                // consolidation reads DateTime.Now separately, so the times can differ slightly.
                cObj.TransitDateTime = DateTime.Now;
                ConsolidationModel.SetStatus(cObj, status, CurrentUser.UserID);
            }
            WriteToOperationsJournal("Отправлено консолидаций: " + AddedConsolidations.Count);
            MessageBox.Show("Консолидации отправлены");
            AddedConsolidations.Clear();
            dataGridConsolidations.ItemsSource = AddedConsolidations.ToArray();
            // The journal refresh comes after the list is cleared, so the control is already empty
            // when the host updates.
            RefreshJournals("ConsolidationJournal");
        }
    }
}

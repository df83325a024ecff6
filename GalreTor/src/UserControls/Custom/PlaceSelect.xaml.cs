/*
 * Wraps an AutoCompleteBox and four scope radio buttons into a place picker that searches
 * countries, regions or cities through the DaltaNia managers. The constructor builds a
 * PlaceSelectFields holder and makes it the box's DataContext. Init then checks one scope and
 * seeds the current place and text. Typing more than three characters fills the suggestions from
 * the checked scope, and closing the drop-down with an item selected raises ValueSelected.
 * ForceValidate switches the holder to immediate validation and then pushes the box bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using DaltaNia.Manager;

namespace GalreTor.UserControls.Custom
{
    /// <summary>
    /// Interaction logic for PlaceSelect.xaml
    /// </summary>
    public partial class PlaceSelect : UserControl
    {
        /// <summary>
        /// Raised from the drop-down closing handler with a PlaceSelectEventArgs carrying the
        /// chosen place's ID and its RegionsBindingScope, and only when an item is selected.
        /// </summary>
        public event EventHandler ValueSelected;

        /// <summary>
        /// Per-instance GUID appended to the radio buttons' GroupName, so several PlaceSelect
        /// controls on one window do not uncheck each other's scope buttons.
        /// </summary>
        protected Guid UniqueID;
        /// <summary>
        /// Holds the selected Place and is the autoComplete DataContext, so SelectedObj, Init and
        /// ForceValidate all work through this one object.
        /// </summary>
        protected PlaceSelectFields psfObj;

        public DaltaNia.Data.Place SelectedObj
        {
            get
            {
                return psfObj.Place;
            }
        }

        public PlaceSelect()
        {
            InitializeComponent();
            // The GUID must exist before loadData runs, because loadData uses it to rename the
            // radio groups.
            UniqueID = Guid.NewGuid();
            loadData();
        }

        private void loadData()
        {
            psfObj = new PlaceSelectFields();

            // GroupName is extended rather than replaced: a group named X becomes X_ plus the
            // GUID. The four buttons stay together in one group but apart from other instances.
            this.PlaceScopeAll.GroupName += "_" + UniqueID.ToString();
            this.PlaceScopeCountry.GroupName += "_" + UniqueID.ToString();
            this.PlaceScopeRegion.GroupName += "_" + UniqueID.ToString();
            this.PlaceScopeCity.GroupName += "_" + UniqueID.ToString();

            autoComplete.DataContext = psfObj;
        }

        public void Init(DaltaNia.Data.Place pObj, PlaceSelectScope scope)
        {
            // Each listed scope checks exactly one button; a scope value with no case here leaves
            // the buttons as they were.
            switch (scope)
            {
                case PlaceSelectScope.All:
                    this.PlaceScopeAll.IsChecked = true;
                    this.PlaceScopeCountry.IsChecked = false;
                    this.PlaceScopeRegion.IsChecked = false;
                    this.PlaceScopeCity.IsChecked = false;
                    break;
                case PlaceSelectScope.City:
                    this.PlaceScopeAll.IsChecked = false;
                    this.PlaceScopeCountry.IsChecked = false;
                    this.PlaceScopeRegion.IsChecked = false;
                    this.PlaceScopeCity.IsChecked = true;
                    break;
                case PlaceSelectScope.Country:
                    this.PlaceScopeAll.IsChecked = false;
                    this.PlaceScopeCountry.IsChecked = true;
                    this.PlaceScopeRegion.IsChecked = false;
                    this.PlaceScopeCity.IsChecked = false;
                    break;
                case PlaceSelectScope.Region:
                    this.PlaceScopeAll.IsChecked = false;
                    this.PlaceScopeCountry.IsChecked = false;
                    this.PlaceScopeRegion.IsChecked = true;
                    this.PlaceScopeCity.IsChecked = false;
                    break;
            }

            // Place is stored before the text is set; a null place clears the box text so no stale
            // name is left showing.
            psfObj.Place = pObj;
            if (pObj != null)
            {
                this.autoComplete.Text = pObj.Name;
            }
            else
            {
                this.autoComplete.Text = String.Empty;
            }
        }

        private void autoComplete_Populating(object sender, PopulatingEventArgs e)
        {
            // Only trimmed input longer than three characters triggers a search: "Rome" (4
            // characters) searches, but "Rom" (3) leaves ItemsSource untouched and
            // PopulateComplete is not called.
            String cs = this.autoComplete.Text.Trim();
            if (cs.Length > 3)
            {
                List<DaltaNia.Data.Place> pl = new List<DaltaNia.Data.Place>();
                // The buttons are tested in the order All, Country, Region, City. All merges the
                // results of all three managers into one list of Place, countries first, then
                // regions, then cities.
                if (this.PlaceScopeAll.IsChecked == true)
                {
                    foreach (DaltaNia.Data.Country c in DaltaNia.Manager.CountryManager.Search(cs.Trim(), false))
                    {
                        pl.Add(c);
                    }
                    foreach (DaltaNia.Data.Region r in DaltaNia.Manager.RegionManager.Search(cs.Trim(), false))
                    {
                        pl.Add(r);
                    }
                    foreach (DaltaNia.Data.City c in DaltaNia.Manager.CityManager.Search(cs.Trim(), false))
                    {
                        pl.Add(c);
                    }
                }
                else
                {
                    if (this.PlaceScopeCountry.IsChecked == true)
                    {
                        foreach (DaltaNia.Data.Country c in DaltaNia.Manager.CountryManager.Search(cs.Trim(), false))
                        {
                            pl.Add(c);
                        }
                    }
                    else
                    {
                        if (this.PlaceScopeRegion.IsChecked == true)
                        {
                            foreach (DaltaNia.Data.Region r in DaltaNia.Manager.RegionManager.Search(cs.Trim(), false))
                            {
                                pl.Add(r);
                            }
                        }
                        else
                        {
                            // With no button checked, the list stays empty and the box is still
                            // given that empty source.
                            if (this.PlaceScopeCity.IsChecked == true)
                            {
                                foreach (DaltaNia.Data.City c in DaltaNia.Manager.CityManager.Search(cs.Trim(), false))
                                {
                                    pl.Add(c);
                                }
                            }
                        }
                    }
                }

                // ItemsSource is replaced on each search, then PopulateComplete tells the box the
                // suggestions are ready.
                autoComplete.ItemsSource = pl;

                this.autoComplete.PopulateComplete();
            }
        }

        //forced validation :) 
        //http://stackoverflow.com/questions/143601/programmatically-force-validation-in-wpf
        private void ForceValidateElements(StackPanel stackPanel)
        {
            // Recurses only into nested StackPanels, so AutoCompleteBoxes inside other panel types
            // are not reached. Pushing SelectedItem back to its source makes the binding run its
            // validation again.
            foreach (FrameworkElement fe in stackPanel.Children)
            {
                if (fe is StackPanel)
                {
                    StackPanel sp = fe as StackPanel;
                    ForceValidateElements(sp);
                }

                if (fe is AutoCompleteBox)
                {
                    // A box without a SelectedItem binding yields a null expression; the resulting
                    // exception is swallowed so the walk goes on.
                    try
                    {
                        AutoCompleteBox ac = fe as AutoCompleteBox;
                        ac.GetBindingExpression(AutoCompleteBox.SelectedItemProperty).UpdateSource();
                    }
                    catch (Exception) { }
                }
            }
        }

        public void ForceValidate()
        {
            // Immediate validation is switched on in psfObj first, then the AutoCompleteBox
            // bindings nested in MainContainer are pushed.
            psfObj.UseImmidiateValidation = true;
            ForceValidateElements(this.MainContainer);
        }

        private void autoComplete_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            // Nothing is raised when the drop-down closes without a selection.
            if (this.autoComplete.SelectedItem != null)
            {
                DaltaNia.Data.Place sel = this.autoComplete.SelectedItem as DaltaNia.Data.Place;

                // The exact runtime type decides the scope: Country and Region map to their own
                // values, and any other Place type, cities included, falls back to City.
                RegionsBindingScope rbs = RegionsBindingScope.City;
                if (sel.GetType() == typeof(DaltaNia.Data.Country))
                    rbs = RegionsBindingScope.Country;
                else
                    if (sel.GetType() == typeof(DaltaNia.Data.Region))
                        rbs = RegionsBindingScope.Region;

                // The event is raised only when there is a subscriber.
                if (this.ValueSelected != null)
                {
                    PlaceSelectEventArgs args = new PlaceSelectEventArgs(sel.ID, rbs);
                    this.ValueSelected(this, args);
                }
            }
        }
    }
}

/*
 * Runs the main window. It reads the signed-in user from the application properties, enables menu
 * items by role, and opens each work area as a tab in an AvalonDock document pane. Every menu
 * handler builds a user control, wraps it in a LayoutDocument keyed by a ContentId, and adds it
 * only when no tab with that ContentId is already in the first document pane. Controls report
 * their actions through an OnWriteToOperationsJournal event, which feeds a newest-first operations
 * journal shown in a combo box. Controls that change data receive RefreshJournals as a callback so
 * that open journal tabs reload their grids. Journal tabs close their own child windows when the
 * tab or the main window closes.
 */
using DaltaNia.Data;
using GalreTor.UserControls.BillControls;
using GalreTor.UserControls.ConsolidationControls;
using GalreTor.UserControls.CourierTasksControls;
using GalreTor.UserControls.RequestControls;
using GalreTor.UserControls.Test;
using GalreTor.UserForms.Other;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Xceed.Wpf.AvalonDock.Themes;

namespace GalreTor
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Signed-in user, read once in the constructor from
        /// Application.Current.Properties["User"]. It drives the role checks in HideMenuItems and
        /// is passed to nearly every control this window opens, so it must be set before either
        /// happens.
        /// </summary>
        protected User CurrentUser;

        /// <summary>
        /// Public print-pooling flag, kept in step with checkBoxPoolDocumentsToPrinter by its
        /// handler. The window passes itself to many of the controls it opens, so they can reach
        /// this public field.
        /// </summary>
        public bool PoolDocumentsToPrinter;
        
        /// <summary>
        /// Operations journal, newest entry first: WriteToOperationsJournal inserts at index 0. It
        /// is created in the constructor before the first log call, which would otherwise fail on a
        /// null list.
        /// </summary>
        protected List<OperationsJournalItem> Journal;

        /// <summary>
        /// Applies role-based access to the menu. Items are only switched off or set from the role
        /// flags here, so an item not touched below keeps whatever enabled state the XAML gives it.
        /// </summary>
        protected void HideMenuItems()
        {
            bool isOfficeManager = CurrentUser.IsUserInRole(RoleArticul.OfficeManager);
            bool isSysAdmin = CurrentUser.IsUserInRole(RoleArticul.Administrator);
            bool isBillController = CurrentUser.IsUserInRole(RoleArticul.BillController);
            bool isBillingManager = CurrentUser.IsUserInRole(RoleArticul.BillingManager);
            bool isClientManager = CurrentUser.IsUserInRole(RoleArticul.ClientManager);

            // The request journal stays enabled for an administrator, an office manager or a bill
            // controller and is disabled for everyone else. It is never set back to true here, so
            // its enabled state for those roles comes from the XAML.
            if (!isSysAdmin)
            {
                if (!(isOfficeManager || isBillController))
                {
                    menuItemRequestJournal.IsEnabled = false;
                }
            }
            
            // Reports are open to administrators, office managers and client managers. For
            // example, a user with only the BillController role gets the request journal but a
            // disabled Reports menu.
            menuItemReports.IsEnabled = (isSysAdmin || isOfficeManager || isClientManager);
            // The API test journal menu is enabled for administrators only, matching the last
            // handler in this window.
            menuItemGalraVikJournal.IsEnabled = isSysAdmin;

        }

        /// <summary>
        /// Order matters here: the journal list must exist before the first log entry, and
        /// CurrentUser must be set before the label and the role checks read it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Journal = new List<OperationsJournalItem>();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The "as" cast yields null when the property is missing or holds another type, and
            // the next line then throws NullReferenceException. The user is expected to be stored
            // before this window is built.
            CurrentUser = Application.Current.Properties["User"] as User;
            labelDisplayName.Content = CurrentUser.DisplayName;
            HideMenuItems();
            // This is the first journal entry, so it ends up at the bottom of the newest-first
            // list as later entries are inserted above it.
            WriteToOperationsJournal("Запуск программы");

            // Reads the file version of the assembly that contains App, which is the running
            // executable, from its version resource.
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location);

            // Appends the file version after a space to the title set in XAML.
            this.Title = Title + " " + fileVersionInfo.FileVersion;

        }

        /// <summary>
        /// Обработчик события записи в журнал операций
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WriteToOperationsJournal(object sender, EventArgs e)
        {
            // Handler shared by every control's OnWriteToOperationsJournal event. The EventArgs
            // must really be WriteToOperationsJournalEventArgs; any other type throws
            // InvalidCastException at this cast.
            WriteToOperationsJournalEventArgs ea = (WriteToOperationsJournalEventArgs)e;
            WriteToOperationsJournal(ea.Message);
        }

        /// <summary>
        /// Запись в журнал операций
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        private void WriteToOperationsJournal(String message)
        {
            // Makes every entry end with a period. "Журнал заявок уже открыт" gains one, while
            // "Открытие массовый сбор грузов." is left as it is. The message must hold at least
            // one character: an empty string throws IndexOutOfRangeException on the index, and
            // null throws NullReferenceException.
            if (message[message.Length - 1] != '.') message += ".";
            // Inserting at index 0 keeps the newest entry first, which is what SelectedIndex = 0
            // below relies on to show the latest message.
            Journal.Insert(0, new OperationsJournalItem(message));
            // A fresh ObservableCollection copy of the list is assigned on every write instead of
            // binding the List itself, because a List does not raise change notifications. Each
            // call therefore rebuilds the combo box contents, at a cost that grows with the
            // journal length.
            comboBoxOperationsJournal.ItemsSource = new ObservableCollection<OperationsJournalItem>(Journal);
            // Selecting index 0 shows the entry just inserted in the closed combo box.
            comboBoxOperationsJournal.SelectedIndex = 0;
        }


        //Сменить тему
        private void MenuItem_ChangeTheme(object sender, RoutedEventArgs e)
        {
            // The trailing space matters: if no case matches, this text is logged as is, and
            // WriteToOperationsJournal turns it into "Смена темы. ." with the theme unchanged.
            String log = "Смена темы. ";
            System.Windows.Controls.MenuItem menuItem = (System.Windows.Controls.MenuItem)sender;
            // Dispatches on the menu item's x:Name, so each theme menu item must be named exactly
            // as one of these cases. A renamed item silently stops changing the theme.
            switch (menuItem.Name)
            {
                case "Aero":
                    // Setting Theme on the docking manager restyles the docking chrome and all
                    // docked documents at once.
                    dockingManager.Theme = new AeroTheme();
                    log += "Текущая тема Aero";
                    break;
                case "Metro":
                    dockingManager.Theme = new MetroTheme();
                    log += "Текущая тема Metro";
                    break;
                case "ExpressionDark":
                    dockingManager.Theme = new ExpressionDarkTheme();
                    log += "Текущая тема ExpressionDark";
                    break;
                case "ExpressionLight":
                    dockingManager.Theme = new ExpressionLightTheme();
                    log += "Текущая тема ExpressionLight";
                    break;

                case "VS2010":
                    dockingManager.Theme = new VS2010Theme();
                    log += "Текущая тема VS2010";
                    break;
            }
            WriteToOperationsJournal(log);
        }

        //Запрос журнал заявок
        private void menuItemRequestJournal_Click(object sender, RoutedEventArgs e)
        {
            // The control is built and subscribed to the journal before the duplicate check. When
            // a request journal tab is already open, this new instance is simply not added and is
            // left for garbage collection.
            RequestJournal control = new RequestJournal(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Журнал заявок";
            newDocument.Content = control;
            newDocument.ContentId = "RequestJournal";
            // Closed is hooked before the document is added. It only fires for a document that is
            // actually in the layout, so a discarded duplicate never triggers it.
            newDocument.Closed += RequestJournal_Closed;

            // Takes the first LayoutDocumentPane found among the layout's descendants. All tabs
            // opened by this window go into that one pane, and RefreshJournals and Window_Closed
            // look only there.
            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // Enumerable.Single is the duplicate check. It returns normally only when exactly
                // one child has this ContentId, and throws InvalidOperationException when there
                // are none or more than one. The throw sends control to the catch block, which is
                // the normal path for opening the tab.
                layoutDocumentPane.Children.Single(p => p.ContentId == "RequestJournal");
                // When the tab is already open, only this message is logged; the existing tab is
                // not activated or brought forward.
                WriteToOperationsJournal("Журнал заявок уже открыт");
            }
            catch
            {
                // This catch-all branch handles the first opening. It adds the document to the
                // pane and makes it the active tab so that it comes to the front.
                layoutDocumentPane.Children.Add (newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие журнала заявок");
            }
        }

        /// <summary>
        /// Runs when the request journal tab is closed, either by the user or by Window_Closed. It
        /// lets the control close any windows it opened.
        /// </summary>
        protected void RequestJournal_Closed(object sender, EventArgs e)
        {
            // The sender is the LayoutDocument this handler was attached to, and its Content is
            // the RequestJournal set when the tab was created. Both casts rely on that pairing.
            var layoutDocument = (Xceed.Wpf.AvalonDock.Layout.LayoutDocument)sender;
            var c = (RequestJournal)layoutDocument.Content;
            c.CloseOpenedWindows();
        }

        //Тестовый элемент пользовательского интерфейа
        private void menuItemTestUserControl_Click(object sender, RoutedEventArgs e)
        {
            // The test control takes only the user: it gets no reference to this window and no
            // journal subscription. This handler logs nothing on either path.
            TestUserControl control = new TestUserControl(CurrentUser);

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Тест";
            newDocument.Content = control;
            newDocument.ContentId = "TestUserControl";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // The same Single-based check as the other handlers. A second click on the menu
                // item leaves the existing test tab as it is, with no message.
                layoutDocumentPane.Children.Single(p => p.ContentId == "TestUserControl");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
            }
        }

        //Массовая печать накладных
        private void menuItemBillMassPrinting_Click(object sender, RoutedEventArgs e)
        {
            // Mass bill printing receives this window but not the current user, unlike most of the
            // other controls.
            BillMassPrinting control = new BillMassPrinting(this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Масс. печать накладных";
            newDocument.Content = control;
            newDocument.ContentId = "BillMassPrinting";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // Exactly one existing "BillMassPrinting" tab makes Single succeed, so only the
                // "already open" message is written.
                layoutDocumentPane.Children.Single(p => p.ContentId == "BillMassPrinting");
                WriteToOperationsJournal("Окно масс. печати накладных уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие масс. печати накладных");
            }
        }


        //Журнал накладных
        private void menuItemBillJournal_Click(object sender, RoutedEventArgs e)
        {
            // The bill journal gets the user and this window; its tab also registers a Closed
            // handler below so that its child windows close with it.
            BillJournal control = new BillJournal(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Журнал накладных";
            newDocument.Content = control;
            newDocument.ContentId = "BillJournal";
            // BillJournal_Closed casts Content to BillJournal, so this handler must only be
            // attached to documents that hold a BillJournal.
            newDocument.Closed += BillJournal_Closed;
            

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // The "BillJournal" ContentId is also the key RefreshJournals switches on, so
                // these strings must stay identical for refreshes to reach this tab.
                layoutDocumentPane.Children.Single(p => p.ContentId == "BillJournal");
                WriteToOperationsJournal("Журнал накладных уже открыт");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие журнала накладных");
            }
        }

        /// <summary>
        /// Closes the windows the bill journal opened when its tab closes, including the closes
        /// driven by Window_Closed at shutdown.
        /// </summary>
        protected void BillJournal_Closed(object sender, EventArgs e)
        {
            var layoutDocument = (Xceed.Wpf.AvalonDock.Layout.LayoutDocument)sender;
            var c = (BillJournal)layoutDocument.Content;
            c.CloseOpenedWindows();
        }

        //Журнал консолидаций
        private void menuItemConsolidationJournal_Click(object sender, RoutedEventArgs e)
        {
            // The consolidation journal follows the same pattern as the bill journal: user, this
            // window, journal subscription and a Closed handler for its child windows.
            ConsolidationJournal control = new ConsolidationJournal(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Журнал консолидаций";
            newDocument.Content = control;
            newDocument.ContentId = "ConsolidationJournal";
            newDocument.Closed += ConsolidationJournal_Closed;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // "ConsolidationJournal" is matched both here and in RefreshJournals. A typo in
                // either place would break the one-tab rule or stop refreshes from reaching this
                // tab.
                layoutDocumentPane.Children.Single(p => p.ContentId == "ConsolidationJournal");
                WriteToOperationsJournal("Журнал консоалидаций уже открыт");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие журнала консолидаций");
            }
        }

        /// <summary>
        /// Closes the windows the consolidation journal opened, using the same sender and Content
        /// casts as the other close handlers.
        /// </summary>
        protected void ConsolidationJournal_Closed(object sender, EventArgs e)
        {
            var layoutDocument = (Xceed.Wpf.AvalonDock.Layout.LayoutDocument)sender;
            var c = (ConsolidationJournal)layoutDocument.Content;
            c.CloseOpenedWindows();
        }
        
        //Массовая отправка консолидаций
        private void menuItemConsolidationSetMassTransit_Click(object sender, RoutedEventArgs e)
        {
            // Mass consolidation dispatch receives RefreshJournals as a callback so that after a
            // change it can reload open journal tabs, either all of them with null or a single one
            // by ContentId.
            ConsolidationSetTransitMass control = new ConsolidationSetTransitMass(CurrentUser, this.RefreshJournals, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Масс. отправка консолидаций";
            newDocument.Content = control;
            newDocument.ContentId = "ConsolidationSetTransitMass";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // A second click while the tab is open logs the message and does not add another
                // tab.
                layoutDocumentPane.Children.Single(p => p.ContentId == "ConsolidationSetTransitMass");
                WriteToOperationsJournal("Окно масс. отправки консолидаций уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие масс. отправки консолидаций");
            }
        }

        /// <summary>
        /// Reloads the grids of open journal tabs in the first document pane. With targetContentId
        /// null, every open consolidation, bill, request and courier-task journal is refreshed.
        /// With a ContentId, only the tab whose ContentId equals it is refreshed. For example,
        /// "BillJournal" refreshes only the bill journal, and "ReportActiveBills" refreshes nothing
        /// because it matches none of the cases.
        /// </summary>
        public void RefreshJournals(string targetContentId)
        {
            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            // Any exception, whether from a failed cast, from a RefreshGrid call or from a missing
            // pane, is swallowed. It ends the loop at once, so journals after the failing one are
            // left unrefreshed and the caller is not told.
            try
            {
                // The foreach casts every child to LayoutDocument. A pane child of another type
                // throws InvalidCastException, which the outer catch swallows.
                foreach (Xceed.Wpf.AvalonDock.Layout.LayoutDocument document in layoutDocumentPane.Children)
                {
                    switch(document.ContentId)
                    {
                        case "ConsolidationJournal":
                            // The condition reads as "targetContentId is null, or it equals this
                            // case". With null the ternary yields false and the negation gives
                            // true; with "ConsolidationJournal" it gives true as well; with any
                            // other id it gives false.
                            if (!(targetContentId != null ? targetContentId != "ConsolidationJournal" : false))
                            {
                                ConsolidationJournal control = (ConsolidationJournal)document.Content;
                                // RefreshGrid takes true here and in the bill and courier-task
                                // cases; the request journal below calls the overload without
                                // arguments.
                                control.RefreshGrid(true);
                            }
                            break;
                        case "BillJournal":
                            if (!(targetContentId != null ? targetContentId != "BillJournal" : false))
                            {
                                BillJournal control = (BillJournal)document.Content;
                                control.RefreshGrid(true);
                            }
                            break;
                        case "RequestJournal":
                            if (!(targetContentId != null ? targetContentId != "RequestJournal" : false))
                            {
                                RequestJournal control = (RequestJournal)document.Content;
                                // The request journal is refreshed with RefreshGrid() and no
                                // argument, unlike the other three journals.
                                control.RefreshGrid();
                            }
                            break;
                        case "CourierTasksJournal":
                            if (!(targetContentId != null ? targetContentId != "CourierTasksJournal" : false))
                            {
                                CourierTasksJournal control = (CourierTasksJournal)document.Content;
                                // "CourierTasksJournal" must match the ContentId set in
                                // menuItemCourierTasksJournal_Click for this case to ever be
                                // reached.
                                control.RefreshGrid(true);
                            }
                            break;
                    }
                }

            }
            catch
            {
            }
        }

        //Массовый прием накладных на склад
        private void menuItemBillMassAcceptToStore_Click(object sender, RoutedEventArgs e)
        {
            // Electronic bill acceptance gets the refresh callback so that it can update the bill
            // and consolidation journals after accepting bills into the warehouse.
            BillAcceptToStoreMass control = new BillAcceptToStoreMass(CurrentUser, this.RefreshJournals, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Прием накладных на склад (электронные)";
            newDocument.Content = control;
            newDocument.ContentId = "BillAcceptToStoreMass";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // The ContentId "BillAcceptToStoreMass" is the one-tab key for electronic
                // acceptance. The handwritten variant below uses a different key, so both can be
                // open at the same time.
                layoutDocumentPane.Children.Single(p => p.ContentId == "BillAcceptToStoreMass");
                WriteToOperationsJournal("Окно приема электронных накладных на склад уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Прием накладных на склад (электронные)");
            }
        }

        private void menuItemConsolidationSetRouteMass_Click(object sender, RoutedEventArgs e)
        {
            // Mass carrier assignment uses the same constructor shape as the other mass
            // operations: user, refresh callback and this window.
            ConsolidationSetRouteMass control = new ConsolidationSetRouteMass(CurrentUser, this.RefreshJournals, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Масс. назначение перевозчика";
            newDocument.Content = control;
            newDocument.ContentId = "ConsolidationSetRouteMass";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // As in every handler, Single throwing on a missing "ConsolidationSetRouteMass"
                // tab is what leads to the tab being added.
                layoutDocumentPane.Children.Single(p => p.ContentId == "ConsolidationSetRouteMass");
                WriteToOperationsJournal("Окно масс. назначение перевозчика уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Масс. назначение перевозчика");
            }
        }

        //Массовый прием накладных на склад (р/п)
        private void menuItemBillMassAcceptToStoreHandwritten_Click(object sender, RoutedEventArgs e)
        {
            // The handwritten acceptance control gets the user and the refresh callback but no
            // reference to this window.
            BillAcceptToStoreMass_Handwritten control = new BillAcceptToStoreMass_Handwritten (CurrentUser, this.RefreshJournals);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Прием накладных на склад (рукописные)";
            newDocument.Content = control;
            // The ContentId "BillAcceptToStoreMassHandwritten" differs from the class name
            // BillAcceptToStoreMass_Handwritten. Only this string matters for the duplicate check,
            // and it must match the one on the Single line.
            newDocument.ContentId = "BillAcceptToStoreMassHandwritten";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                layoutDocumentPane.Children.Single(p => p.ContentId == "BillAcceptToStoreMassHandwritten");
                WriteToOperationsJournal("Окно приема электронных накладных на склад (р/п) уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Прием накладных на склад (рукописные)");
            }
        }

        //Заполнить р/п накладные
        private void menuItemBillFillHandwritten_Click(object sender, RoutedEventArgs e)
        {
            // Filling handwritten bills receives the refresh callback, so a caller can ask for
            // open journals to reload after bills are filled.
            BillFillHandwritten control = new BillFillHandwritten(CurrentUser, this.RefreshJournals, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Заполнить р/п накладные";
            newDocument.Content = control;
            newDocument.ContentId = "BillFillHandwritten";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // One tab per ContentId: a second "BillFillHandwritten" tab is never added while
                // one is open in the pane.
                layoutDocumentPane.Children.Single(p => p.ContentId == "BillFillHandwritten");
                WriteToOperationsJournal("Окно заполнения рукописных накладных уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Заполнить р/п накладные");
            }
        }

        
        //Загрузить накладные из файла
        private void menuItemBillAddFromFile_Click(object sender, RoutedEventArgs e)
        {
            // Bill import from a file gets the user and the refresh callback but not this window.
            BillAddFromFile control = new BillAddFromFile(CurrentUser, this.RefreshJournals);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Загрузить накладные из файла";
            newDocument.Content = control;
            newDocument.ContentId = "BillAddFromFile";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // When the import tab is already open, the freshly built BillAddFromFile instance
                // is dropped and only a message is logged.
                layoutDocumentPane.Children.Single(p => p.ContentId == "BillAddFromFile");
                WriteToOperationsJournal("Окно загрузки накладных из файла уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Загрузить накладные из файла");
            }
        }

        //Журнал задач курьерам
        private void menuItemCourierTasksJournal_Click(object sender, RoutedEventArgs e)
        {
            // The courier tasks journal is one of the four journal kinds that RefreshJournals
            // reloads. Its tab also gets a Closed handler so that its child windows are closed
            // with it.
            CourierTasksJournal control = new CourierTasksJournal(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Журнал задач курьерам";
            newDocument.Content = control;
            newDocument.ContentId = "CourierTasksJournal";
            newDocument.Closed += CourierTasksJournal_Closed;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                layoutDocumentPane.Children.Single(p => p.ContentId == "CourierTasksJournal");
                WriteToOperationsJournal("Журнал задач курьерам уже открыт");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие журнала задач курьерам");
            }
        }

        /// <summary>
        /// Closes the child windows of the courier tasks journal when its tab is closed, whether by
        /// the user or during Window_Closed.
        /// </summary>
        protected void CourierTasksJournal_Closed(object sender, EventArgs e)
        {
            var layoutDocument = (Xceed.Wpf.AvalonDock.Layout.LayoutDocument)sender;
            var c = (CourierTasksJournal)layoutDocument.Content;
            c.CloseOpenedWindows();
        }

        //Создание задач курьерам - массовые на доставку
        private void menuItemCreateCourierTasksDelivery_Click(object sender, RoutedEventArgs e)
        {
            // Mass delivery task creation gets the user, the refresh callback and this window, so
            // it can trigger a reload of the courier tasks journal among others.
            CreateCourierTasksDelivery control = new CreateCourierTasksDelivery(CurrentUser, this.RefreshJournals,this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Задачи на доставку (массовые)";
            newDocument.Content = control;
            newDocument.ContentId = "CreateCourierTasksDelivery";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // The check uses the ContentId "CreateCourierTasksDelivery", separate from the
                // pickup tasks key below, so the two tabs can coexist.
                layoutDocumentPane.Children.Single(p => p.ContentId == "CreateCourierTasksDelivery");
                WriteToOperationsJournal("Окно задачи на доставку (массовые) уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Задачи на доставку (массовые)");
            }
        }

        //Создание задач курьерам - массовые на забор
        private void menuItemCreateCourierTasksFence_Click(object sender, RoutedEventArgs e)
        {
            // Mass pickup task creation receives only the user and the refresh callback.
            CreateCourierTasksFence control = new CreateCourierTasksFence(CurrentUser, this.RefreshJournals);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Задачи на забор (массовые)";
            newDocument.Content = control;
            newDocument.ContentId = "CreateCourierTasksFence";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // Single succeeds only with exactly one "CreateCourierTasksFence" tab, and in that
                // case no second tab is opened.
                layoutDocumentPane.Children.Single(p => p.ContentId == "CreateCourierTasksFence");
                WriteToOperationsJournal("Окно задачи на забор (массовые) уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Задачи на забор (массовые)");
            }
        }

        /// <summary>
        /// Runs after the main window has closed. It closes every tab in the first document pane
        /// one by one so that each document raises Closed, and the journal tabs then run
        /// CloseOpenedWindows.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // The pane is looked up again on every pass, and the loop ends only when Children is
            // empty. It relies on each Close() removing its document from the pane, since the loop
            // has no other way to advance.
            while (dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault().Children.Count() > 0)
            {
                // Always takes the child at index 0, because closing it shifts the remaining
                // children down.
                var layoutDocument = (Xceed.Wpf.AvalonDock.Layout.LayoutDocument)(dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault().Children[0]);
                layoutDocument.Close();
            }
        }

        private void menuItemAboutProgramm_Click(object sender, RoutedEventArgs e)
        {
            AboutProgram win = new AboutProgram();
            // ShowDialog is modal and blocks this handler until the About window closes. No
            // journal entry is written.
            win.ShowDialog();
        }

        private void menuItemConsolidationSetBillsToMoscowAgent_Click(object sender, RoutedEventArgs e)
        {
            // The transfer to the Moscow delivery department receives the refresh callback, so
            // open journals can reload after bills are moved.
            ConsolidationSetBillsToMoscowAgentMass control = new ConsolidationSetBillsToMoscowAgentMass(CurrentUser, this.RefreshJournals, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Переброс на отдел доставки по Москве";
            newDocument.Content = control;
            newDocument.ContentId = "ConsolidationSetBillsToMoscowAgentMass";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                layoutDocumentPane.Children.Single(p => p.ContentId == "ConsolidationSetBillsToMoscowAgentMass");
                WriteToOperationsJournal("Окно переброс на отдел доставки по Москве уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                // This message already ends with a period, so WriteToOperationsJournal leaves it
                // unchanged.
                WriteToOperationsJournal("Открытие переброс на отдел доставки по Москве.");
            }
        }

        private void menuItemMassRequestsToSingleRecevier2_Click(object sender, RoutedEventArgs e)
        {
            // Mass cargo collection gets the user and the refresh callback; the "2" in the class
            // name is reused unchanged as the ContentId below.
            MassRequestToSingleReceiver2 control = new MassRequestToSingleReceiver2(CurrentUser, this.RefreshJournals);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Массовый сбор грузов";
            newDocument.Content = control;
            newDocument.ContentId = "MassRequestToSingleReceiver2";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // The one-tab key is "MassRequestToSingleReceiver2", which matches the ContentId
                // set above.
                layoutDocumentPane.Children.Single(p => p.ContentId == "MassRequestToSingleReceiver2");
                WriteToOperationsJournal("Окно массовый сбор грузов уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие массовый сбор грузов.");
            }
        }

        private void checkBoxPoolDocumentsToPrinter_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool. The indeterminate state (null) is stored as false, so
            // PoolDocumentsToPrinter is true only when the box is explicitly checked. Reading
            // IsChecked instead of assuming true lets the same handler handle either transition.
            this.PoolDocumentsToPrinter = checkBoxPoolDocumentsToPrinter.IsChecked ?? false;
        }

        private void menuItemReportPayByReciver_Click(object sender, RoutedEventArgs e)
        {
            // The report controls live in UserControls.ReportControls and receive the user and
            // this window but no refresh callback, since the shown code passes none.
            UserControls.ReportControls.ReportPayByReciver control = new UserControls.ReportControls.ReportPayByReciver(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Отчет. Оплата получателем";
            newDocument.Content = control;
            newDocument.ContentId = "ReportPayByReciver";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // If the "ReportPayByReciver" tab exists, only a message is logged and the tab is
                // not focused.
                layoutDocumentPane.Children.Single(p => p.ContentId == "ReportPayByReciver");
                WriteToOperationsJournal("Окно Отчет. Оплата получателем уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие Отчет. Оплата получателем.");
            }
        }

        private void menuItemReportSendToAgent_Click(object sender, RoutedEventArgs e)
        {
            // Opens the report on cargo handed to an agent, with the same construction as the
            // other reports.
            UserControls.ReportControls.ReportSendToAgent control = new UserControls.ReportControls.ReportSendToAgent(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Отчет. По грузам, переданным агенту";
            newDocument.Content = control;
            newDocument.ContentId = "ReportSendToAgent";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                layoutDocumentPane.Children.Single(p => p.ContentId == "ReportSendToAgent");
                // When the tab is already open, this branch logs the report's title without an
                // "already open" phrase. The open branch below logs the same title prefixed with
                // "Открытие".
                WriteToOperationsJournal("Окно Отчет. По грузам, переданным агенту");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие Отчет. По грузам, переданным агенту");
            }
        }

        private void menuItemClientReportBills_Click(object sender, RoutedEventArgs e)
        {
            // Opens the client cargo report as a single tab keyed "ReportClientReportBills".
            UserControls.ReportControls.ReportClientReportBills control = new UserControls.ReportControls.ReportClientReportBills(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Отчет. По грузам клиента";
            newDocument.Content = control;
            newDocument.ContentId = "ReportClientReportBills";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                layoutDocumentPane.Children.Single(p => p.ContentId == "ReportClientReportBills");
                // As with the agent report, the duplicate branch logs the plain title with no
                // "already open" phrase.
                WriteToOperationsJournal("Окно Отчет. По грузам клиента");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие Отчет. По грузам клиента");
            }
        }

        private void menuItemEmptyBills_Click(object sender, RoutedEventArgs e)
        {
            // Opens the report on unfilled bills. The Reports menu that holds these items is
            // enabled only for administrators, office managers and client managers.
            UserControls.ReportControls.ReportEmptyBills control = new UserControls.ReportControls.ReportEmptyBills(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Отчет. По незаполненным накладным";
            newDocument.Content = control;
            newDocument.ContentId = "ReportEmptyBills";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // The "ReportEmptyBills" key decides whether the tab already exists; finding
                // exactly one such tab skips the add.
                layoutDocumentPane.Children.Single(p => p.ContentId == "ReportEmptyBills");
                WriteToOperationsJournal("Окно Отчет. По незаполненным накладным уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие Отчет. По незаполненным накладным.");
            }
        }

        private void menuItemReportShippingExpired_Click(object sender, RoutedEventArgs e)
        {
            // Opens the overdue shipments report in its own tab keyed "ReportShippingExpired".
            UserControls.ReportControls.ReportShippingExpired control = new UserControls.ReportControls.ReportShippingExpired(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Отчет. По просроченным доставкам";
            newDocument.Content = control;
            newDocument.ContentId = "ReportShippingExpired";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // "ReportShippingExpired" and "ReportShippingDeliveryExpired" are distinct keys,
                // so these two reports can be open side by side.
                layoutDocumentPane.Children.Single(p => p.ContentId == "ReportShippingExpired");
                WriteToOperationsJournal("Окно Отчет. По просроченным доставкам уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие Отчет. По просроченным доставкам.");
            }
        }

        private void menuItemReportShippingDeliveryExpired_Click(object sender, RoutedEventArgs e)
        {
            // Opens the report on overdue delivery deadlines, built like the other reports from
            // the user and this window.
            UserControls.ReportControls.ReportShippingDeliveryExpired control = new UserControls.ReportControls.ReportShippingDeliveryExpired(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Отчет. По просроченным срокам доставки";
            newDocument.Content = control;
            newDocument.ContentId = "ReportShippingDeliveryExpired";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // Exactly one matching tab means the report is already open; none or several send
                // control to the catch block, which adds a new tab.
                layoutDocumentPane.Children.Single(p => p.ContentId == "ReportShippingDeliveryExpired");
                WriteToOperationsJournal("Окно Отчет. По просроченным срокам доставки уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие Отчет. По просроченным срокам доставки.");
            }
        }

        private void menuItemReportActiveBills_Click(object sender, RoutedEventArgs e)
        {
            // Opens the active bills report in a tab keyed "ReportActiveBills". RefreshJournals
            // has no case for this key, so this report is never refreshed through that callback.
            UserControls.ReportControls.ReportActiveBills control = new UserControls.ReportControls.ReportActiveBills(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Отчет. Об активных накладных";
            newDocument.Content = control;
            newDocument.ContentId = "ReportActiveBills";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // Single on "ReportActiveBills" is the one-tab check, and only a message is
                // written when it succeeds.
                layoutDocumentPane.Children.Single(p => p.ContentId == "ReportActiveBills");
                WriteToOperationsJournal("Окно Отчет. Об активных накладных уже открыто");
            }
            catch
            {
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие Отчет. Об активных накладных.");
            }
        }

        private void menuItemGalraVikJournal_Click(object sender, RoutedEventArgs e)
        {
            // Opens the API test journal, whose menu item HideMenuItems enables for administrators
            // only. It gets the user and this window; no Closed handler is attached, unlike the
            // other journals.
            UserControls.GalraVik.GalraVikJournal control = new UserControls.GalraVik.GalraVikJournal(CurrentUser, this);
            control.OnWriteToOperationsJournal += WriteToOperationsJournal;

            Xceed.Wpf.AvalonDock.Layout.LayoutDocument newDocument = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            newDocument.Title = "Журнал тестирования API";
            newDocument.Content = control;
            newDocument.ContentId = "GalraVikJournal";

            Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane layoutDocumentPane = dockingManager.Layout.Descendents().OfType<Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane>().FirstOrDefault();
            try
            {
                // With the tab already open, the duplicate branch logs just the title, "Журнал
                // тестирования API", and does not focus the tab.
                layoutDocumentPane.Children.Single(p => p.ContentId == "GalraVikJournal");
                WriteToOperationsJournal("Журнал тестирования API");
            }
            catch
            {
                // On first opening the document is added to the shared pane and activated, and the
                // opening is written to the operations journal.
                layoutDocumentPane.Children.Add(newDocument);
                dockingManager.Layout.ActiveContent = newDocument;
                WriteToOperationsJournal("Открытие журнала тестирования API");
            }

        }

    }
}

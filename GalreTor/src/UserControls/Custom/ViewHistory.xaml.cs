/*
 * Lists the change history of one business entity in a data grid grouped by scope. Init stores the
 * scope and entity and immediately builds the grid; the scope decides which HistoryManager lookup
 * runs and which entity type the object is cast to. Each history entry's author ID is resolved
 * against a dictionary of all user names, with a fixed fallback text when the ID is missing or
 * unknown. Each entry becomes a ViewHistoryGridRow with angle-bracket tags stripped from its
 * message.
 */
using System;
using System.Collections.Generic;
using DaltaNia.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DaltaNia.Manager;
using DaltaNia.Model;

namespace GalreTor.UserControls.Custom
{
    /// <summary>
    /// Interaction logic for ViewHistory.xaml
    /// </summary>
    public partial class ViewHistory : UserControl
    {

        #region Protected Свойства

        /// <summary>
        /// Must name the actual type of ViewHistoryObj, since the matching case casts with as and
        /// reads ID from the result.
        /// </summary>
        protected HistoryScope Scope;

        /// <summary>
        /// Until Init runs this is null, and a null object gives the grid an empty list.
        /// </summary>
        protected Object ViewHistoryObj;

        #endregion


        #region Конструкторы и инициализаторы

        public ViewHistory()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Метод инициализации объекта, который подлежит мониторингу
        /// </summary>
        /// <param name="scope">Область видимости</param>
        /// <param name="viewHistoryObj">Объект, который подлежит мониторингу</param>
        public void Init(HistoryScope scope, Object viewHistoryObj)
        {
            this.Scope = scope;
            this.ViewHistoryObj = viewHistoryObj;

            // Init is the only place the grid is filled, so calling it again is how the history is
            // reloaded for the same or another entity.
            ListCollectionView newListCollectionView = (ListCollectionView)(new ListCollectionView(GetBindCollection()));
            newListCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("ScopeDisplay"));
            this.dataGridHistory.ItemsSource = newListCollectionView;
        }

        #endregion

        #region Реализация
        /// <summary>
        /// Метод получения списка историй
        /// </summary>
        /// <returns></returns>
        protected List<ViewHistoryGridRow> GetBindCollection()
        {
            List<ViewHistoryGridRow> list = new List<ViewHistoryGridRow>();

            // All user names are read once per load, before the null check, so the author lookups
            // below are dictionary reads rather than one query per entry.
            Dictionary<int, string> allUsers = UsersModel.GetAllUserNames();


            if (ViewHistoryObj != null)
            {
                List<History> historyCollection = null;

                switch (Scope)
                {
                    case HistoryScope.Bill:
                        historyCollection =
                            HistoryManager.GetByBillID((this.ViewHistoryObj as Bill).ID);
                        break;
                    case HistoryScope.Consolidation:
                        historyCollection =
                            HistoryManager.GetByConsolidationID((this.ViewHistoryObj as Consolidation).ID);
                        break;
                    case HistoryScope.CourierTask:
                        historyCollection =
                            HistoryManager.GetByCourierTaskID((this.ViewHistoryObj as CourierTask).ID);
                        break;
                    case HistoryScope.Request:
                        historyCollection =
                            HistoryManager.GetByRequestID((this.ViewHistoryObj as Request).ID);
                        break;
                    case HistoryScope.Invoice:
                        historyCollection =
                            HistoryManager.GetByInvoiceID((this.ViewHistoryObj as Invoice).ID);
                        break;
                    case HistoryScope.AgentInvoice:
                        historyCollection =
                            HistoryManager.GetByAgentInvoiceID((this.ViewHistoryObj as AgentInvoice).ID);
                        break;
                }

                const string noUser = "Пользователь не найден.";
                string authorName;
                foreach (var historyItem in historyCollection)
                {
                    authorName = string.Empty;
                    // Both a null AuthorID and an ID absent from the dictionary give the fallback
                    // text; e.g. AuthorID 7 present in the dictionary gives that user's name,
                    // while a null AuthorID gives noUser.
                    if (historyItem.AuthorID.HasValue && allUsers.ContainsKey(historyItem.AuthorID.Value))
                    {
                        authorName = allUsers[historyItem.AuthorID.Value];
                    }
                    else
                    {
                        authorName = noUser;
                    }
                    // Each row keeps the entry's own scope, which drives its grouping label,
                    // rather than the control's Scope.
                    list.Add(new ViewHistoryGridRow(historyItem.ID, historyItem.Message, historyItem.CreateDate,
                        historyItem.Scope, authorName));
                }
            }

            return list;
        }

        #endregion
    }

    /// <summary>
    /// строка грида истории
    /// </summary>
    public class ViewHistoryGridRow
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Дата создания сообщения
        /// </summary>
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Область действия сообщения
        /// </summary>
        public HistoryScope Scope { get; set; }
        /// <summary>
        /// Отображение области действия сообщения
        /// </summary>
        public string ScopeDisplay
        {
            // Grouping key for the grid view built in Init; a scope without a case here gives an
            // empty label.
            get
            {
                String scopeDisplay = String.Empty;
                switch (this.Scope)
                {
                    case HistoryScope.AgentInvoice:
                        scopeDisplay = "Счет агента";
                        break;
                    case HistoryScope.Bill:
                        scopeDisplay = "Накладная";
                        break;
                    case HistoryScope.Consolidation:
                        scopeDisplay = "Консолидация";
                        break;
                    case HistoryScope.CourierTask:
                        scopeDisplay = "Задача курьеру";
                        break;
                    case HistoryScope.Invoice:
                        scopeDisplay = "Счет";
                        break;
                    case HistoryScope.Request:
                        scopeDisplay = "Заявка";
                        break;
                }
                return scopeDisplay;
            }
        }
        /// <summary>
        /// Имя автора
        /// </summary>
        public string AuthorName { get; set; }

        public ViewHistoryGridRow(int id, string message, DateTime createDate, HistoryScope scope, string authorName)
        {
            this.ID = id;
            // The lazy pattern drops each tag on its own, e.g. "<i>Status</i> set" becomes "Status
            // set"; a null message makes Replace throw ArgumentNullException.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern: @"<.*?>",
                options: System.Text.RegularExpressions.RegexOptions.Compiled);
            this.Message = regex.Replace(message, string.Empty);
            this.CreateDate = createDate;
            this.Scope = scope;
            this.AuthorName = authorName;
        }
    }
}

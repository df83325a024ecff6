/*
 * Shows the comments attached to one business entity in a data grid grouped by scope, and lets the
 * user add a new one. Init stores the scope, the entity and the current user, then builds the
 * grid; the scope decides which CommentsManager lookup runs and which entity type the object is
 * cast to. Adding runs forced validation through ViewCommentsFields, which reports errors only
 * while its UseImmidiateValidation flag is set. It then saves the trimmed text, resets the inputs,
 * raises CommentAdded and reloads the grid. Each comment becomes a ViewCommentsGridRow whose
 * message has angle-bracket tags removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DaltaNia.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.Reflection;

namespace GalreTor.UserControls.Custom
{
    /// <summary>
    /// Interaction logic for ViewComments.xaml
    /// </summary>
    public partial class ViewComments : UserControl
    {
        #region Свойства

        /// <summary>
        /// Chooses both the CommentsManager query and the entity type ViewCommentsObj is cast to,
        /// so it must match the actual type of ViewCommentsObj; a mismatched as-cast yields null
        /// and reading its ID throws.
        /// </summary>
        protected CommentsScope Scope;

        /// <summary>
        /// The entity whose comments are shown; while it is null, as it is until Init runs, the
        /// grid gets an empty list.
        /// </summary>
        protected Object ViewCommentsObj;

        /// <summary>
        /// Validation source set as the text box's DataContext; its Comment value and
        /// immediate-validation flag decide what IsError reports before a comment is saved.
        /// </summary>
        protected ViewCommentsFields vcfItem;

        /// <summary>
        /// Its UserID is sent with each new comment, so Init must run before the add button is
        /// used.
        /// </summary>
        protected User CurrentUser;

        /// <summary>
        /// Событие добавления комментария
        /// </summary>
        public event EventHandler CommentAdded;
        #endregion
        #region Конструкторы и инициализаторы

        public ViewComments()
        {
            InitializeComponent();
            // Created before the DataContext is assigned so the text box binding has a source from
            // the start.
            vcfItem = new ViewCommentsFields();
            this.textBoxComment.DataContext = vcfItem;
        }

        /// <summary>
        /// Инициализация контрола
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="viewCommentsObj"></param>
        /// <param name="currentUser"></param>
        public void Init(CommentsScope scope, Object viewCommentsObj, User currentUser)
        {
            this.Scope = scope;
            this.ViewCommentsObj = viewCommentsObj;
            this.CurrentUser = currentUser;
            // Loads right away, so a second Init call with another entity replaces the grid
            // contents.
            RefreshGrid();
        }
        #endregion

        #region Реализация UI
        /// <summary>
        /// Обновление списка комментариев
        /// </summary>
        protected void RefreshGrid()
        {
            // A fresh view is built on each call and replaces ItemsSource, so the grid shows the
            // latest read from the comments manager.
            ListCollectionView newListCollectionView = (ListCollectionView)(new ListCollectionView(GetBindCollection()));
            // Groups rows by the label from ViewCommentsGridRow.ScopeDisplay; a scope with no
            // label there falls into a group with an empty name.
            newListCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("ScopeDisplay"));
            dataGridComments.ItemsSource = newListCollectionView;
        }

        /// <summary>
        /// Получение списка комментариев
        /// </summary>
        /// <returns></returns>
        protected List<ViewCommentsGridRow> GetBindCollection()
        {
            List<ViewCommentsGridRow> list = new List<ViewCommentsGridRow>();
            if (ViewCommentsObj != null)
            {
                List<Comments> comments = null;
                // Each case reads the ID from ViewCommentsObj cast to the entity type named by the
                // scope, e.g. scope Invoice with an Invoice whose ID is 15 calls
                // GetByInvoiceID(15).
                switch (Scope)
                {
                    case CommentsScope.Bill:
                        comments = DaltaNia.Manager.CommentsManager.GetByBillID((this.ViewCommentsObj as Bill).ID);
                        break;
                    case CommentsScope.Consolidation:
                        comments = DaltaNia.Manager.CommentsManager.GetByConsolidationID((this.ViewCommentsObj as Consolidation).ID);
                        break;
                    case CommentsScope.CourierTask:
                        comments = DaltaNia.Manager.CommentsManager.GetByCourierTaskID((this.ViewCommentsObj as CourierTask).ID);
                        break;
                    case CommentsScope.Request:
                        comments = DaltaNia.Manager.CommentsManager.GetByRequestID((this.ViewCommentsObj as Request).ID);
                        break;
                    case CommentsScope.Invoice:
                        comments = DaltaNia.Manager.CommentsManager.GetByInvoiceID((this.ViewCommentsObj as Invoice).ID);
                        break;
                    case CommentsScope.AgentInvoice:
                        comments = DaltaNia.Manager.CommentsManager.GetByAgentInvoiceID((this.ViewCommentsObj as AgentInvoice).ID);
                        break;
                }
                foreach (Comments comment in comments)
                {
                    // Author names are not resolved here, so AuthorName stays empty for every
                    // comment row; the row constructor strips markup from the text.
                    list.Add(new ViewCommentsGridRow(comment.ID, comment.Comment, comment.CreateDate, comment.Scope, string.Empty));
                }
            }
            return list;
        }

        /// <summary>
        /// Рекурсивная функция проходится по всем StackPanel
        /// и делает принудительную валидацию
        /// </summary>
        /// <param name="stackPanel"></param>
        private void ForceValidateElements(StackPanel stackPanel)
        {
            // Walks depth first: a nested StackPanel is searched fully before its later siblings,
            // and only TextBoxes reached through StackPanels are updated.
            foreach (FrameworkElement element in stackPanel.Children)
            {
                if (element is StackPanel)
                {
                    StackPanel elementTyped = element as StackPanel;
                    ForceValidateElements(elementTyped);
                }
                if (element is TextBox)
                {
                    try
                    {
                        TextBox elementTyped = element as TextBox;
                        //Принудительно UpdateSourceTrigger для текущего элемента в PropertyChanged 
                        elementTyped.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Принудительная валидация
        /// </summary>
        private void ForceValidate()
        {
            // Must be set before the sources update, otherwise the indexer returns null for every
            // field and nothing is marked invalid.
            vcfItem.UseImmidiateValidation = true;
            // Only StackPanels that are direct children of gridMain are searched, so a TextBox
            // placed straight in gridMain is not revalidated here.
            foreach (FrameworkElement element in gridMain.Children)
            {
                if (element is StackPanel)
                {
                    ForceValidateElements(element as StackPanel);
                }
            }
        }
        #endregion

        #region Обработчики событий

        
        private void buttonDoAddComment_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs first so vcfItem holds the current text and IsError reflects it;
            // with an empty box IsError becomes true and nothing is saved.
            ForceValidate();

            if (!vcfItem.IsError)
            {
                string comment = textBoxComment.Text.Trim();
                // A null IsChecked (the third state) counts as not private.
                bool isPrivate = checkBoxIsPrivate.IsChecked.GetValueOrDefault() && checkBoxIsPrivate.IsChecked.HasValue;
                // IDPub receives the entity's ID in every case, and idName its ID as text except
                // for a bill, which passes the bill's IDPub value; e.g. a Bill with ID 10 and
                // IDPub 5001 gives IDPub 10 and idName "5001".
                int IDPub = 0;
                string idName = string.Empty;
                switch (Scope)
                {
                    case CommentsScope.AgentInvoice:
                        IDPub = (this.ViewCommentsObj as AgentInvoice).ID;
                        idName = (this.ViewCommentsObj as AgentInvoice).ID.ToString();
                        break;
                    case CommentsScope.Bill:
                        IDPub = (this.ViewCommentsObj as Bill).ID;
                        idName = (this.ViewCommentsObj as Bill).IDPub.ToString();
                        break;
                    case CommentsScope.Consolidation:
                        IDPub = (this.ViewCommentsObj as Consolidation).ID;
                        idName = (this.ViewCommentsObj as Consolidation).ID.ToString();
                        break;
                    case CommentsScope.CourierTask:
                        IDPub = (this.ViewCommentsObj as CourierTask).ID;
                        idName = (this.ViewCommentsObj as CourierTask).ID.ToString();
                        break;
                    case CommentsScope.Invoice:
                        IDPub = (this.ViewCommentsObj as Invoice).ID;
                        idName = (this.ViewCommentsObj as Invoice).ID.ToString();
                        break;
                    case CommentsScope.Request:
                        IDPub = (this.ViewCommentsObj as Request).ID;
                        idName = (this.ViewCommentsObj as Request).ID.ToString();
                        break;
                }
                DaltaNia.Manager.CommentsManager.Add(IDPub, Scope, CurrentUser.UserID, comment, isPrivate,
                    idName);
                // Turned off before the box is cleared, so the now-empty field is not flagged as
                // an error once the comment is saved.
                vcfItem.UseImmidiateValidation = false;
                this.textBoxComment.Text = string.Empty;
                this.checkBoxIsPrivate.IsChecked = false;
                // Raised after the save and after the inputs are reset; the arguments carry the
                // trimmed text and private flag captured before the reset.
                if (CommentAdded != null)
                {
                    ViewCommentsEventArgs newCommentsEventArgs = new ViewCommentsEventArgs(Scope, ViewCommentsObj, comment, isPrivate);
                    CommentAdded(this, newCommentsEventArgs);
                }
                // Reloads from the comments manager so the new comment appears in the grid.
                RefreshGrid();
            }
        }   
        #endregion


    }

    /// <summary>
    /// строка грида комментариев
    /// </summary>
    public class ViewCommentsGridRow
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
        public CommentsScope Scope { get; set; }
        /// <summary>
        /// Отображение области действия сообщения
        /// </summary>
        public string ScopeDisplay
        {
            // This label is the grouping key used by the grid view; a scope with no case here
            // yields an empty string.
            get
            {
                String scopeDisplay = String.Empty;
                switch (this.Scope)
                {
                    case CommentsScope.AgentInvoice:
                        scopeDisplay = "Счет агента";
                        break;
                    case CommentsScope.Bill:
                        scopeDisplay = "Накладная";
                        break;
                    case CommentsScope.Consolidation:
                        scopeDisplay = "Консолидация";
                        break;
                    case CommentsScope.CourierTask:
                        scopeDisplay = "Задача курьеру";
                        break;
                    case CommentsScope.Invoice:
                        scopeDisplay = "Счет";
                        break;
                    case CommentsScope.Request:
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

        public ViewCommentsGridRow(int id, string message, DateTime createDate, CommentsScope scope, string authorName)
        {
            this.ID = id;
            // The lazy pattern removes each tag separately, e.g. "<b>Hi</b> all" becomes "Hi all";
            // a null message makes Replace throw ArgumentNullException.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern: @"<.*?>", 
                options: System.Text.RegularExpressions.RegexOptions.Compiled);
            this.Message = regex.Replace(message, string.Empty);
            this.CreateDate = createDate;
            this.Scope = scope;
            this.AuthorName = authorName;
        }
    }

    /// <summary>
    /// Поля для контрола
    /// </summary>
    public class ViewCommentsFields : IDataErrorInfo
    {
        /// <summary>
        /// Filled from the text box through its binding; it is the only name the indexer checks.
        /// </summary>
        public String Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
            }
        }


        /// <summary>
        /// While false the indexer reports no errors at all, so IsError stays false; ForceValidate
        /// sets it and a successful add clears it.
        /// </summary>
        public bool UseImmidiateValidation = false;


        private string _comment;

        public ViewCommentsFields()
        {
        }

        /// <summary>
        /// Есть ли ошибки
        /// </summary>
        public bool IsError
        {
            get
            {
                bool result = false;
                // Reflection also returns IsError, Error and the indexer itself, but the indexer
                // switch only knows "Comment", so only that property can make the result true;
                // e.g. with the flag set and Comment empty, this["Comment"] returns a message and
                // IsError is true.
                PropertyInfo[] allPropertysInfo = this.GetType().GetProperties
                    (BindingFlags.Public | BindingFlags.Instance);
                foreach (var propertyInfo in allPropertysInfo)
                {
                    if (this[propertyInfo.Name] != null)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Для интерфейса IDataErrorInfo
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Для интерфейса IDataErrorInfo
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                // Keeps an untouched form from showing the required-field error before the user
                // tries to add.
                if (!UseImmidiateValidation)
                    return null;

                string result = null;

                try
                {
                    switch (columnName)
                    {
                        case "Comment":


                            if (String.IsNullOrEmpty(this.Comment))
                            {
                                result = "Поле обязательно для заполнения";
                            }
                            break;
                    }
                }
                catch
                {
                }
                return result;
            }
        }
    }
    #region Аргументы событий

    /// <summary>
    /// Класс параметров события ViewCommentsEventArgs
    /// </summary>
    public class ViewCommentsEventArgs : EventArgs
    {
        public string Comment;
        public bool IsPrivate;

        /// <summary>
        /// Protected, so handlers of CommentAdded can read only Comment and IsPrivate unless they
        /// use a subclass.
        /// </summary>
        protected CommentsScope Scope;

        protected Object ViewCommentsObj;

        public ViewCommentsEventArgs(CommentsScope scope, Object viewCommentsObj, string comment, bool isPrivate)
        {
            this.Scope = scope;
            this.ViewCommentsObj = viewCommentsObj;
            this.Comment = comment;
            this.IsPrivate = isPrivate;
        }
    }
    #endregion
}

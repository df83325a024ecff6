/*
 * Code-behind for a control that creates many requests from one spreadsheet, keeping the file
 * dialogs and message boxes out of its view model. The constructor creates the view model, makes
 * it the DataContext and subscribes to its five events. Each handler does the user-facing part:
 * saving the template bytes to disk, reading a chosen .xlsx back into the view model, confirming a
 * row deletion, or reporting validation and success. On success, the view model is cleared and the
 * host's journals are refreshed through the delegate given to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalreTor.UserControls.RequestControls.ViewModels;
using System.IO;

namespace GalreTor.UserControls.RequestControls
{
    /// <summary>
    /// Interaction logic for MassRequestToSingleReceiver2.xaml
    /// </summary>
    public partial class MassRequestToSingleReceiver2 : UserControl
    {
        public DaltaNia.Data.User CurrentUser;

        public EventHandler OnWriteToOperationsJournal;

        protected MassRequestToSingleReceiverViewModel viewModel;

        //Обновление журнала заявок
        public RefreshJournalsDelegate RefreshJournals;

        public MassRequestToSingleReceiver2(DaltaNia.Data.User uObj, RefreshJournalsDelegate refreshJournalsFunction)
        {
            InitializeComponent();

            CurrentUser = uObj;

            // The view model must exist before the handlers are attached below. The handlers reach
            // it through this field rather than through the sender.
            viewModel = new MassRequestToSingleReceiverViewModel();
            this.DataContext = viewModel;

            viewModel.OnDownloadTemplate += new EventHandler<MassRequestToSingleReceiverDownloadTemplateEventArgs>(viewModel_DownloadTemplate);
            viewModel.OnUploadTemplate += new EventHandler(viewModel_UploadTemplate);
            viewModel.OnDeleteRow += new EventHandler(viewModel_DeleteRow);
            viewModel.OnValidationError += new EventHandler(viewModel_ValidationError);
            viewModel.OnSuccess += new EventHandler(viewModel_Success);

            // This delegate must be non-null by the time OnSuccess fires, because
            // viewModel_Success calls it without a check.
            RefreshJournals = refreshJournalsFunction;
        }

        /// <summary>
        /// The order is message, then Clear, then refresh. Passing null selects the delegate's
        /// default target, the same as calling it with no argument.
        /// </summary>
        public void viewModel_Success(object sender, EventArgs e)
        {
            MessageBox.Show("Все заявки созданы успешно");
            viewModel.Clear();

            RefreshJournals(null);
        }

        public void viewModel_ValidationError(object sender, EventArgs e)
        {
            MessageBox.Show("Некоторые поля заполнены с ошибками. Они помечены оранжевым цветом.");
        }

        /// <summary>
        /// The view model only signals the request. The row is removed only when the user answers
        /// Yes, and No leaves everything unchanged.
        /// </summary>
        public void viewModel_DeleteRow(object sender, EventArgs e)
        {
            if (MessageBox.Show("Вы уверены, что хотите удалить строку?", "Удалить строку", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                viewModel.DoDeleteRow();
            }
        }

        public void viewModel_DownloadTemplate(object sender, MassRequestToSingleReceiverDownloadTemplateEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "Excel Files(.xlsx)|*.xlsx";
            dlg.FileName = "Шаблон. Массовый сбор грузов";

            // ShowDialog returns bool?, so comparing with true treats both cancel and null as "do
            // nothing".
            if (dlg.ShowDialog() == true)
            {
                string filename = dlg.FileName;
                try
                {
                    // FileMode.Create replaces an existing file of that name. The template bytes
                    // from the event args are written in one call.
                    using (FileStream fileStream = new FileStream(filename, FileMode.Create))
                    {
                        fileStream.Write(e.Template.FileData, 0, e.Template.FileData.Length);
                    }
                    MessageBox.Show("Шаблон успешно сохранен по пути " + filename);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Не удалось сохранить шаблон на диск. Текст ошибки:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Both a read failure and any exception thrown by DoUploadTemplate land in the same catch,
        /// so both are reported with the same "could not read document" message.
        /// </summary>
        public void viewModel_UploadTemplate(object sender, EventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Excel Files(.xlsx)|*.xlsx";

            if (dlg.ShowDialog() == true)
            {
                string filename = dlg.FileName;
                try
                {
                    byte[] docData = null;
                    // FileShare.ReadWrite lets the file be opened even while another program holds
                    // it open for writing, for example a workbook still open in Excel.
                    using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // The buffer is sized to the whole file, and the length is narrowed to int
                        // for Read.
                        docData = new byte[fileStream.Length];
                        fileStream.Read(docData, 0, (int)fileStream.Length);
                    }
                    viewModel.DoUploadTemplate(docData);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Не удалось прочитать документ. Текст ошибки:" + ex.Message);
                }
            }
        }

        #region /*** Delegates ***/
        /// <summary>
        /// The optional parameter is what lets viewModel_Success call the delegate with null,
        /// meaning no specific target.
        /// </summary>
        public delegate void RefreshJournalsDelegate(string targetContentId = null);
        #endregion
    }
}

/*
 * Helpers that take a stored document's bytes and either print them through a hidden Excel
 * instance or write them to a path the user picks in a save dialog. Both build the file name from
 * DocumentTemplatesModel.GetArticulStr. Both pick .csv for CSV documents and Excel format for
 * every other file type.
 */
using System;
using DaltaNia.Model;
using DaltaNia.Data;
using System.Windows;
using System.IO;
using System.Security;

using Excel = Microsoft.Office.Interop.Excel;

namespace GalreTor.Utils
{
    public class Utils
    {
        public static void PrintDocument(DocumentTemplatesArticul articul, Documents doc, int copies)
        {
            Excel.Application xlApp;
            Excel.Workbook xlWorkBook;
            // Excel starts before the try block, so the Quit in finally runs for any failure that
            // happens after it has started.
            xlApp = new Microsoft.Office.Interop.Excel.Application();
            try
            {
            xlApp.Visible = false;
            xlApp.DisplayAlerts = false;

            
            // Any file type other than CSV is written with an .xlsx extension.
            string fileName = DocumentTemplatesModel.GetArticulStr(articul) + (doc.FileType == DocumentTemplatesFileType.CSV ? ".csv" : ".xlsx");
            // The file is written next to the executable and is overwritten each time the same
            // articul is printed.
            string path = AppDomain.CurrentDomain.BaseDirectory + @"\" + fileName;

            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                stream.Write(doc.FileData, 0, doc.FileData.Length);  //write bytes to file
                stream.Close();
            }

            // Type.Missing fills every optional COM parameter, so Excel uses its defaults for
            // them.
            xlWorkBook = xlApp.Workbooks.Open(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            // Prints from page 1 with the requested number of copies.
            xlWorkBook.PrintOut(1, Type.Missing, copies, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            // Closes the workbook without saving changes.
            xlWorkBook.Close(false, Type.Missing, Type.Missing);

            }
            finally
            {
                xlApp.Quit();
            }
        }

        public static void SaveDocument(DocumentTemplatesArticul articul, Documents doc)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();

            // Any type other than CSV gets the Excel filter, which matches the extension
            // PrintDocument chooses.
            switch (doc.FileType)
            {
                default:
                    {
                        sfd.Filter = "Файлы Excel (*.xlsx)|*.xlsx";
                        break;
                    }
                case DocumentTemplatesFileType.CSV:
                    {
                        sfd.Filter = "Файлы CSV (*.csv)|*.csv";
                        break;
                    }
            }

            // The suggested name is the articul string, a space, and the document's ObjectID.
            sfd.FileName = (DocumentTemplatesModel.GetArticulStr(articul) + " " + doc.ObjectID).ToString();

            // Nothing is written if the user cancels the dialog.
            if(sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = sfd.FileName;

                using (FileStream stream = new FileStream(fileName, FileMode.Create))
                {
                    stream.Write(doc.FileData, 0, doc.FileData.Length);  //write bytes to file
                    stream.Close();
                }
            }
        }
    }
}

using DaltaNia.Data;
using DaltaNia.Manager;
using System;
using System.Collections.Generic;

namespace DaltaNia.Model
{
    /// <summary>
    /// Модель шаблона документа
    /// </summary>
    public class DocumentTemplatesModel
    {
        /// <summary>
        /// Получение всех шаблонов документов
        /// </summary>
        /// <returns></returns>
        public static List<DocumentTemplates> GetAll()
        {
            // Each method below only passes its arguments through to DocumentTemplatesManager, so
            // what happens on a missing or unknown entry is decided there.
            return DocumentTemplatesManager.GetAll();
        }

        /// <summary>
        /// Получить шаблоны документов по принадлежности шаблона
        /// </summary>
        /// <param name="scope">Принадлежность шаблона</param>
        /// <returns>Список шаблонов документов</returns>
        public static List<DocumentTemplates> GetByScope(DocumentTemplatesScope scope)
        {
            return DocumentTemplatesManager.GetByScope(scope);
        }

        /// <summary>
        /// Получить шаблон документа по артикулу
        /// </summary>
        /// <param name="articul">Артикул шаблона</param>
        /// <returns>Шаблон документа</returns>
        public static DocumentTemplates GetByArticul(DocumentTemplatesArticul articul)
        {
            return DocumentTemplatesManager.GetByArticul(articul);
        }
        /// <summary>
        /// Получить шаблон документа по идентификатору
        /// </summary>
        /// <param name="Id">Идентификатор шаблона</param>
        /// <returns>Шаблон документа</returns>
        public static DocumentTemplates GetByID(int Id)
        {
            return DocumentTemplatesManager.GetByID(Id);
        }
        /// <summary>
        /// Удалить шаблон документа
        /// </summary>
        /// <param name="id">Идентификатор шаблона</param>
        /// <param name="userId">Идентификатор пользователя совершившего операцию</param>
        /// <exception cref="Exception">Ошибка при работе с БД</exception>
        public static void Del(int id, int userId)
        {
            DocumentTemplatesManager.Del(id, userId);
        }

        /// <summary>
        /// Обновление шаблона документа
        /// </summary>
        /// <param name="id">Идентификатор шаблона</param>
        /// <param name="description">Описание</param>
        /// <param name="articul">Артикул</param>
        /// <param name="scope">Область визуализации шаблона</param>
        /// <param name="fileType">Расширение файла</param>
        /// <param name="fileData">Содержимое файла</param>
        /// <param name="userId">Идентификатор пользователя совершившего операцию</param>        
        /// <exception cref="Exception">Ошибка при работе с БД</exception>
        public static void Upd(int id, string description, DocumentTemplatesArticul articul, DocumentTemplatesScope scope, DocumentTemplatesFileType fileType, byte[] fileData, int userId)
        {
            // All fields are passed together, so an update sends the file content and type along
            // with the description each time.
            DocumentTemplatesManager.Upd(id, description, articul, scope, fileType, fileData, userId);
        }

        /// <summary>
        /// Добавляет шаблон документа
        /// </summary>
        /// <param name="description">Описание документа</param>
        /// <param name="articul">Артикул</param>
        /// <param name="scope">Область визуализации шаблона</param>
        /// <param name="fileType">Расширение файла</param>
        /// <param name="fileData">Содержимое файла</param>
        /// <param name="userId">Ид пользователя, произведшего операцию</param>        
        /// <exception cref="Exception">Ошибка при работе с БД</exception>
        public static void Add(string description, DocumentTemplatesArticul articul, DocumentTemplatesScope scope, DocumentTemplatesFileType fileType, byte[] fileData, int userId)
        {
            DocumentTemplatesManager.Add(description, articul, scope, fileType, fileData, userId);
        }

        /// <summary>
        /// Получить принадлежность шаблона по строковому представлению
        /// </summary>
        /// <param name="scopeStr">Строковое представление принадлежности шаблона</param>
        /// <returns>Перечисление с принадлежностью шаблона</returns>
        public static DocumentTemplatesScope GetScope(string scopeStr)
        {
            return DocumentTemplatesManager.GetScope(scopeStr);
        }
        /// <summary>
        /// /// Получить строковое представление принадлежности шаблона  
        /// </summary>
        /// <param name="scope">Принадлежность шаблона</param>
        /// <returns>Строковое представление принадлежности шаблона</returns>
        public static string GetScopeStr(DocumentTemplatesScope scope)
        {
            return DocumentTemplatesManager.GetScopeStr(scope);
        }

        /// <summary>
        /// Получить строковое имя для отображения артикула
        /// </summary>
        /// <param name="articul">Артикул</param>
        /// <returns>Строковое имя для отображения</returns>
        public static string GetArticulStr(DocumentTemplatesArticul articul)
        {
            return DocumentTemplatesManager.GetArticulStr(articul);
        }
        /// <summary>
        /// Получить артикул по текстовому значению
        /// </summary>
        /// <param name="articulStr">Текстовое значение артикула</param>
        /// <returns></returns>
        public static DocumentTemplatesArticul GetArticul(string articulStr)
        {
            return DocumentTemplatesManager.GetArticul(articulStr);
        }
        /// <summary>
        /// Получить строковое имя для отображения артикула
        /// </summary>
        /// <param name="articul">Артикул</param>
        /// <returns></returns>
        public static string GetArticulStrDisplay(DocumentTemplatesArticul articul)
        {
            return DocumentTemplatesManager.GetArticulStrDisplay(articul);
        }

        /// <summary>
        /// Получение формата файла по его имени
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <returns>Перечисление с форматами файлов</returns>
        public static DocumentTemplatesFileType? GetFileTypeByFileName(string fileName)
        {
            // Null means the format is not supported, so callers must check HasValue before using
            // the result.
            DocumentTemplatesFileType? res = null; //Возвращаемое значение
            //Разделитель между именем файла и расширением файла
            var separator = '.';
            // Only the text after the last dot counts, so "a.b.xlsx" gives Excel; a name with no
            // dot is checked whole, so a bare "xlsx" also gives Excel.
            var tmpArr = fileName.Split(separator);
            var tmpFilenameLastPart = tmpArr[tmpArr.Length - 1];
            // The comparison ignores case, so ".XLSX" and ".xlsx" match alike; any other
            // extension, including the older ".xls" and ".doc", returns null rather than throwing.
            switch (tmpFilenameLastPart.ToUpper()) //Сверка расширения с имеющимися в системе
            {
                case "XLSX":
                    res = DocumentTemplatesFileType.Excel;
                    break;
                case "DOCX":
                    res = DocumentTemplatesFileType.Word;
                    break;
                default:                    
                    break;
            }
            return res;
        }

        /// <summary>
        /// Получить список доступных для использования артикулов при создании документа
        /// </summary>
        /// <param name="scope">Принадлежность шаблона</param>
        /// <returns>Список доступных артикулов</returns>
        public static List<DocumentTemplatesArticul> GetArticulCollectionByScope(DocumentTemplatesScope scope)
        {
            // Each scope maps to a fixed list of articuls in this order; a scope with no case here
            // gets an empty list, never null.
            var res = new List<DocumentTemplatesArticul>();
            switch (scope)
            {
                case DocumentTemplatesScope.Request:
                    res.Add(DocumentTemplatesArticul.MassRequestToSingleReceiver);
                    break;
                case DocumentTemplatesScope.AgentInvoice:
                    res.Add(DocumentTemplatesArticul.AgentInvoice);
                    break;
                // Courier tasks offer two articuls, delivery and fence; the delivery sheet above
                // is built from the first of them.
                case DocumentTemplatesScope.CourierTask:
                    res.Add(DocumentTemplatesArticul.CourierTaskRoutingSheetDelivery);
                    res.Add(DocumentTemplatesArticul.CourierTaskRoutingSheetFence);                    
                    break;
                case DocumentTemplatesScope.Bill:
                    res.Add(DocumentTemplatesArticul.Bill);
                    res.Add(DocumentTemplatesArticul.BillLabel);
                    res.Add(DocumentTemplatesArticul.BillAddFromFile);
                    res.Add(DocumentTemplatesArticul.BillDouble);
                    res.Add(DocumentTemplatesArticul.BillShippingExpired);
                    res.Add(DocumentTemplatesArticul.BillShippingDeliveryExpired);
                    break;
                case DocumentTemplatesScope.Consolidation:
                    res.Add(DocumentTemplatesArticul.ConsolidationManifest);
                    res.Add(DocumentTemplatesArticul.ConsolidationTTN);
                    res.Add(DocumentTemplatesArticul.ConsolidationLabel);
                    res.Add(DocumentTemplatesArticul.ConsolidationVnukovoCargo);
                    break;
                case DocumentTemplatesScope.Report:
                    res.Add(DocumentTemplatesArticul.ClientReportBills);
                    res.Add(DocumentTemplatesArticul.ReportPayByReciver);
                    res.Add(DocumentTemplatesArticul.ReportSendToAgent);
                    res.Add(DocumentTemplatesArticul.ReportEmptyBills);
                    res.Add(DocumentTemplatesArticul.ReportActiveBills);
                    break;
                case DocumentTemplatesScope.Other:
                    res.Add(DocumentTemplatesArticul.CalculatorReport);
                    res.Add(DocumentTemplatesArticul.CountryRegionCityCatalog);
                    res.Add(DocumentTemplatesArticul.AddressBookAddFromFile);
                    break;
                case DocumentTemplatesScope.Invoice:
                    res.Add(DocumentTemplatesArticul.Invoice);
                    break;
            }
            return res;
        }

    }
}

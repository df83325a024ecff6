/*
 * Imports address-book contacts from an Excel file given as bytes, and exposes thin static
 * wrappers over AddressBookManager for the other address-book operations. The import reads the
 * counterparty number from cell B5 and data rows from columns A to I, starting at row 8. Each row
 * is validated on its own, and a row is saved through Add only when onlyVerify is false and the
 * counterparty number was read. Every outcome is collected as one message per row, and the
 * messages are returned as a single text for the caller to show.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using DaltaNia.Data;
using DaltaNia.ExcelReaderManager;
using DaltaNia.Manager;

namespace DaltaNia.Model {
    public class AddressBookModel {
        public static string ImportFromFile(byte[] fileData, bool onlyVerify) {
            // The same value defines where the interval starts and seeds rowCounter, so messages
            // carry real sheet row numbers: the third row read is reported as row 10.
            int startRow = 8;
            List<string> validationResults = new List<string>();

            ExcelReaderManager.ExcelReaderManager excelReaderManager = new ExcelReaderManager.ExcelReaderManager(fileData);
            excelReaderManager.AddIntervalCells(startRow, null, "A", "I");
            excelReaderManager.AddSingleCell(5, "B");
            // ReadDocument must run after both cells are registered, because CellsSingle[0] and
            // CellsInterval[0] below refer to the first, and only, cells registered here.
            excelReaderManager.ReadDocument();

            int senderId = 0;
            try {
                senderId = Convert.ToInt32(excelReaderManager.CellsSingle[0].Value);
                validationResults.Add("Строка 5. Номер контрагента найден. Номер контрагента равен:" + senderId);
            } catch (Exception error) {
                // A bad or missing counterparty number does not stop the import. It forces
                // verify-only mode, so every row is still checked but none is saved.
                validationResults.Add("Строка 5. Не удалось узнать номер контрагента. Текст ошибки: " + error.Message);
                //Без номера контрагента строки только проверяются
                onlyVerify = true;
            }
            int rowCounter = startRow;
            // Each row gets its own try block, so one invalid row adds an error message and the
            // loop moves on to the next row.
            foreach (List<string> rowItems in excelReaderManager.CellsInterval[0].Values) {
                try {
                    //Привязка
                    AddressBookScope addressBookScope = AddressBookScope.All;
                    // The value is trimmed and upper-cased before matching, so case and
                    // surrounding spaces don't matter. An empty cell or any other text fails the
                    // row.
                    switch (rowItems[0].Trim().ToUpper()) {
                        case ("ОТПРАВИТЕЛЬ"):
                            addressBookScope = AddressBookScope.Sender;
                            break;
                        case ("ПОЛУЧАТЕЛЬ"):
                            addressBookScope = AddressBookScope.Reciver;
                            break;
                        case ("ОТПРАВИТЕЛЬ И ПОЛУЧАТЕЛЬ"):
                            addressBookScope = AddressBookScope.All;
                            break;
                        default:
                            throw new Exception("Поле Привязка заполнено не корректно");
                    }
                    //ФИО
                    string contactName = rowItems[1].Trim();
                    if (string.IsNullOrEmpty(contactName)) {
                        throw new Exception("Поле Ф.И.О. обязательно для заполнения");
                    }
                    //Адрес
                    string contactAddress = rowItems[2].Trim();
                    if (string.IsNullOrEmpty(contactAddress)) {
                        throw new Exception("Поле Адрес обязательно для заполнения");
                    }
                    //Телефон
                    string contactPhone = rowItems[3].Trim();
                    //Факс
                    string contactFax = rowItems[4].Trim();
                    //Email
                    string contactEMail = rowItems[5].Trim();
                    if (!string.IsNullOrEmpty(contactEMail)) {
                        string pattern = @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";
                        if (!Regex.IsMatch(contactEMail, pattern)) {
                            throw new Exception("Поле EMail не корректно");
                        }
                    }
                    //Куда (страна, регион, город)
                    RegionsBindingScope regionsBindingScope = RegionsBindingScope.City;
                    switch (rowItems[6].Trim().ToUpper()) {
                        case ("СТРАНА"):
                            regionsBindingScope = RegionsBindingScope.Country;
                            break;
                        case ("РЕГИОН"):
                            regionsBindingScope = RegionsBindingScope.Region;
                            break;
                        case ("ГОРОД"):
                            regionsBindingScope = RegionsBindingScope.City;
                            break;
                        default:
                            throw new Exception("Поле Куда (страна, регион, город) заполнено не корректно");
                    }
                    //Код нас, пункта
                    int placeToID = 0;
                    try {
                        // Text such as "12a" makes Convert throw. The original exception is
                        // replaced so the row message names the field instead of showing the
                        // conversion error.
                        placeToID = Convert.ToInt32(rowItems[7].Trim());
                    } catch {
                        throw new Exception("Поле Код нас, пункта заполнено не корректно");
                    }
                    //Филиал принимающий груз
                    string addressee = rowItems[8].Trim();
                    //Если все поля заполнены корректно продолжаем выполнение
                    validationResults.Add("Строка " + rowCounter + ". Строка не содержит ошибок");
                    if (!onlyVerify) {
                        // No receiver ID is passed. The fax value goes into Add's description
                        // parameter, in the order the manager call expects.
                        Add(senderId,
                            null,
                            placeToID,
                            regionsBindingScope,
                            contactName,
                            contactAddress,
                            contactEMail,
                            contactPhone,
                            contactFax,
                            addressee,
                            addressBookScope);
                    }
                } catch (Exception error) {
                    validationResults.Add("Строка " + rowCounter + ". " + error.Message);
                } finally {
                    // Runs on success and on error alike, so the row number stays aligned with the
                    // sheet even after a failed row.
                    rowCounter++;
                }
            }
            // AppendLine puts each message on its own line, in the order the rows were processed.
            StringBuilder resultText = new StringBuilder();
            foreach (string validationResult in validationResults) {
                resultText.AppendLine(validationResult);
            }
            return resultText.ToString();
        }  

        /// <summary>
        /// This and the following members only forward to AddressBookManager and add no checks of
        /// their own.
        /// </summary>
        public static AddressBookScope GetAddressBookScope(string addressBookScopeStr) {
            return AddressBookManager.GetAddressBookScope(addressBookScopeStr);
        }

        public static string GetAddressBookScopeString(AddressBookScope addressBookScope) {
            return AddressBookManager.GetAddressBookScopeString(addressBookScope);
        }

        public static string GetAddressBookScopeStringDisplay(AddressBookScope addressBookScope) {
            return AddressBookManager.GetAddressBookScopeStringDisplay(addressBookScope);
        }

        public static void Add(int senderId, int? reciverID, int? placeToID, RegionsBindingScope? placeToScope, string contactName, string contactAddress, string contactEMail, string contactPhone, string description, string addressee, AddressBookScope scope) {
            AddressBookManager.Add(senderId, reciverID, placeToID, placeToScope, contactName, contactAddress, contactEMail, contactPhone, description, addressee, scope);
        }

        /// <summary>
        /// Takes the same arguments as Add, plus the id of the record to change.
        /// </summary>
        public static void Upd(int id, int senderId, int? reciverID, int? placeToID, RegionsBindingScope? placeToScope, string contactName, string contactAddress, string contactEMail, string contactPhone, string description, string addressee, AddressBookScope scope) {
            AddressBookManager.Upd(id, senderId, reciverID, placeToID, placeToScope, contactName, contactAddress, contactEMail, contactPhone, description, addressee, scope);
        }

        public static AddressBook GetByID(int id) {
            return AddressBookManager.GetByID(id);
        }

        /// <summary>
        /// Returns whatever list the manager builds for this sender. No filtering or sorting is
        /// done here.
        /// </summary>
        public static List<AddressBook> GetBySenderID(int senderId) {
            return AddressBookManager.GetBySenderID(senderId);
        }

        public static void Del(int id) {
            AddressBookManager.Del(id);
        }
    }
}

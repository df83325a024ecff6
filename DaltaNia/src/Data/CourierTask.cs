/*
 * Carries one courier task as plain settable properties, all filled by one positional constructor,
 * plus read-only properties that turn them into display text. Each derived value (the courier's
 * full name, a Courier object, the scope and status labels, the priority word and the formatted
 * dates) is worked out again on every read, so it follows later changes to the stored properties.
 * Name joining is handed to Courier.GetLFP and the enum labels to CourierTaskManager.
 */
using System;
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    /// <summary>
    /// Задание курьеру на забор (Request) или доставку (Bill) груза. Фамилия, имя и отчество
    /// курьера приходят вместе с заданием; Courier и строковые представления вычисляются из
    /// полей задания при каждом чтении.
    /// </summary>
    public class CourierTask
    {
        public int ID { get; set; }

        /// <summary>
        /// ID объекта задания (накладной или заявки, см. ObjectScope)
        /// </summary>
        public int ObjectID { get; set; }

        public CourierTaskObjectScope ObjectScope { get; set; }

        public int ManagerID { get; set; }

        /// <summary>
        /// Also becomes the ID of the Courier object built by the Courier property; nothing here
        /// checks that it matches the three courier name fields.
        /// </summary>
        public int CourierID { get; set; }

        /// <summary>
        /// true - доставка, false - забор
        /// </summary>
        public bool IsDelivery { get; set; }

        public CourierTaskStatus Status { get; set; }

        public string Address { get; set; }

        public string Comment { get; set; }

        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Назначенное время выполнения
        /// </summary>
        public DateTime ExecutionDate { get; set; }

        /// <summary>
        /// Stays null until a value is given, and is kept apart from ExecutedDate, which is what
        /// ExecutedDateStr formats.
        /// </summary>
        public DateTime? CloseDate { get; set; }

        /// <summary>
        /// Used together with PlaceScope, the same place key pair that CourierInPlace and
        /// UserInPlace store.
        /// </summary>
        public int PlaceID { get; set; }

        public RegionsBindingScope PlaceScope { get; set; }

        public string PlaceName { get; set; }

        public string ContactName { get; set; }

        public string ContactEMail { get; set; }

        public string ContactPhone { get; set; }

        public bool IsHighPriority { get; set; }

        public string Description { get; set; }

        public string CourierLastName { get; set; }

        public string CourierFirstName { get; set; }

        public string CourierPatronymic { get; set; }

        public string ContactCompany { get; set; }

        public double? PaySumm { get; set; }

        public double? Weight { get; set; }

        public int? NumberOfSeats { get; set; }

        /// <summary>
        /// Фактическое время выполнения
        /// </summary>
        public DateTime? ExecutedDate { get; set; }

        /// <summary>
        /// Ф.И.О. получателя/отправителя груза
        /// </summary>
        public string ClientLFP { get; set; }

        /// <summary>
        /// Номер объекта задания для показа
        /// </summary>
        public string ObjectIDDisplay { get; set; }

        public int? AgentID { get; set; }

        /// <summary>
        /// Фамилия Имя Отчество курьера
        /// </summary>
        public string CourierLFP
        {
            // Joins through Courier.GetLFP, so null or blank name parts are skipped and the result
            // is never null; with only a last name set it is just that name.
            get { return Courier.GetLFP(CourierLastName, CourierFirstName, CourierPatronymic); }
        }

        /// <summary>
        /// Курьер, собранный из полей задания (ветвь дерева, описание и дата удаления не заполнены)
        /// </summary>
        public Courier Courier
        {
            // Builds a new Courier on every read, so changes made to the returned object are lost;
            // CourierTreeID is null, Description is empty and DeleteDate is left at its default
            // null, so the courier looks not deleted whatever its stored state.
            get { return new Courier(CourierID, null, CourierLastName, CourierFirstName, CourierPatronymic, String.Empty); }
        }

        public string ObjectScopeString
        {
            // The label text comes from CourierTaskManager for the current ObjectScope;
            // StatusString below does the same for Status.
            get { return CourierTaskManager.GetObjectScopeStringDisplay(ObjectScope); }
        }

        public string StatusString
        {
            get { return CourierTaskManager.GetStatusStringDisplay(Status); }
        }

        public string IsHighPriorityString
        {
            get
            {
                // Gives the Russian words for yes and no rather than the bool itself.
                if (IsHighPriority)
                {
                    return "Да";
                }
                else
                {
                    return "Нет";
                }
            }
        }

        public string ExecutionDateStr
        {
            // Date and time in the current culture's short formats, joined by one space; the
            // _DateOnly and _TimeOnly properties below give each half alone.
            get { return ExecutionDate.ToShortDateString() + " " + ExecutionDate.ToShortTimeString(); }
        }

        public string ExecutionDateStr_DateOnly
        {
            get { return ExecutionDate.ToShortDateString(); }
        }

        public string ExecutionDateStr_TimeOnly
        {
            get { return ExecutionDate.ToShortTimeString(); }
        }

        public string ExecutedDateStr
        {
            get
            {
                // A null ExecutedDate gives an empty string rather than a formatted default date.
                if (ExecutedDate.HasValue)
                    return ExecutedDate.Value.ToShortDateString() + " " + ExecutedDate.Value.ToShortTimeString();
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Assigns each of the 31 arguments to the property of the same name, in order, with no
        /// checks; many neighbouring arguments share a type (strings, nullable numbers, dates), so
        /// passing two of them in swapped order still compiles.
        /// </summary>
        public CourierTask(int id, int objectID, CourierTaskObjectScope objectScope, int managerID, int courierID,
            bool isDelivery, CourierTaskStatus status, string address, string comment, DateTime createDate,
            DateTime executionDate, DateTime? closeDate, int placeID, RegionsBindingScope placeScope,
            string placeName, string contactName, string contactEMail, string contactPhone, bool isHighPriority,
            string description, string courierLastName, string courierFirstName, string courierPatronymic,
            string contactCompany, double? paySumm, double? weight, int? numberOfSeats, DateTime? executedDate,
            string clientLFP, string objectIDDisplay, int? agentID)
        {
            this.ID = id;
            this.ObjectID = objectID;
            this.ObjectScope = objectScope;
            this.ManagerID = managerID;
            this.CourierID = courierID;
            this.IsDelivery = isDelivery;
            this.Status = status;
            this.Address = address;
            this.Comment = comment;
            this.CreateDate = createDate;
            this.ExecutionDate = executionDate;
            this.CloseDate = closeDate;
            this.PlaceID = placeID;
            this.PlaceScope = placeScope;
            this.PlaceName = placeName;
            this.ContactName = contactName;
            this.ContactEMail = contactEMail;
            this.ContactPhone = contactPhone;
            this.IsHighPriority = isHighPriority;
            this.Description = description;
            this.CourierLastName = courierLastName;
            this.CourierFirstName = courierFirstName;
            this.CourierPatronymic = courierPatronymic;
            this.ContactCompany = contactCompany;
            this.PaySumm = paySumm;
            this.Weight = weight;
            this.NumberOfSeats = numberOfSeats;
            this.ExecutedDate = executedDate;
            this.ClientLFP = clientLFP;
            this.ObjectIDDisplay = objectIDDisplay;
            this.AgentID = agentID;
        }
    }
}

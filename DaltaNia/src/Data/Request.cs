/*
 * Represents a request as loaded, with client, company, status, trace and last courier task names
 * already included as plain values. Several properties (Agent, Client, Company, Status,
 * PrevStatus, Bills) instead call a model or manager each time they are read, and this class keeps
 * no cache of those results. The display properties combine the stored names with the parsed
 * courier task status. IsFenceExpired uses the creation date and the hour limit passed to the
 * constructor. The class is marked serializable.
 */
using System;
using System.Collections.Generic;
using DaltaNia.Manager;
using DaltaNia.Model;
using System.Drawing;
using DaltaNia.Utils;
namespace DaltaNia.Data
{
    [Serializable]
    public class Request
    {
        public int ID { get; set; }
        public int? ClientID { get; set; }
        public string ClientName { get; set; }
        public int? AgentID;
        public string AgentName;
        /// <summary>
        /// Looks up the agent through ContragentModel on each read, while Client uses
        /// ContragentManager. With no AgentID it returns null without any lookup.
        /// </summary>
        public Contragent Agent
        {
            get
            {
                if (AgentID.HasValue)
                {
                    return ContragentModel.GetById((int)AgentID, true);
                }
                return null;
            }
        }
        public string SenderName;
        public DateTime CreateDate { get; set; }
        public double CreateDateTimestamp
        {
            get
            {
                // Converts CreateDate through Utils.GetTimeStamp; the unit of the result is set by
                // that helper.
                return Utils.Utils.GetTimeStamp(CreateDate);                
            }
        }
        public int PlaceFromID { get; set; }
        public RegionsBindingScope PlaceFromScope { get; set; }
        public string PlaceFromCode
        {
            get
            {
                // Combines the id and the scope name with an underscore, so id 12 with scope City
                // gives "12_City". The same id under a different scope therefore gives a different
                // code.
                return PlaceFromID + "_" + PlaceFromScope.ToString();
            }
        }
        public string FromName { get; set; }
        public int StatusID { get; set; }
        public Status Status
        {
            get
            {
                // Resolves StatusID through StatusManager on every read. StatusName and
                // StatusColor are separate values taken from the constructor and are not refreshed
                // from this lookup.
                return StatusManager.GetByID(StatusID);
            }
        }
        public string StatusName { get; set; }
        public int UserID { get; set; }
        public int CompanyID { get; set; }
        public string CompanyName { get; set; }
        public Company Company
        {
            get
            {
                return CompanyManager.GetById(CompanyID, true);
            }
        }
        public Contragent Client
        {
            get
            {
                if (ClientID.HasValue)
                {
                    return ContragentManager.GetById((int)ClientID,true);
                }
                return null;
            }
         }
        public string ContactAddress { get; set; }
        public string ContactName { get; set; }
        public string ContactPhone { get; set; }
        public string ContactEMail { get; set; }
        public string Description { get; set; }
        public DateTime? LoadingDateTime { get; set; }
        public string LoadingDateTimeStr
        {
            get
            {
                // Falls back to the CreateDate text when no loading time is set, so this string is
                // never empty. LoadingDateTimeTimestamp returns 0.0 in the same case.
                if (LoadingDateTime != null)
                {
                    return LoadingDateTime.Value.ToShortDateString() + " " + LoadingDateTime.Value.ToShortTimeString();
                }
                else
                {
                    return CreateDate.ToShortDateString() + " " + CreateDate.ToShortTimeString();
                }
            }
        }
        public double LoadingDateTimeTimestamp
        {
            get
            {
                // Gives 0.0 rather than the creation timestamp when there is no loading time,
                // unlike LoadingDateTimeStr.
                if (LoadingDateTime != null)
                {                    
                    return Utils.Utils.GetTimeStamp(LoadingDateTime.Value);
                }
                else
                {
                    return 0.0;
                }
            }
        }
        public bool IsHighPriority { get; set; }
        public string IsHighPriorityStr
        {
            get
            {
                if (IsHighPriority)
                {
                    return "Высокая";
                }
                else
                {
                    return "Обычная";
                }
            }
        }
        public string Name
        {
            get
            {
                // With a client, the text starts with ClientName. Without one, it starts with a
                // private-person label and also adds the raw LastExecuteStatus text. Both branches
                // then add the display form when the status parses. Example with no client,
                // FromName "A", StatusName "New" and LastExecuteStatus null: the label, "/ из: A /
                // статус: New / ", and nothing after the last separator.
                if (ClientID != null)
                {
                    string response = ClientName + " / из: " + FromName + " / статус: " + StatusName;
                    if (LastExecuteStatusEnum.HasValue)
                    {
                        response += " / " + LastExecuteStatusDisplay;
                    }
                    return response;
                }
                else
                {
                    string response = "ч. лицо / из: " + FromName + " / статус: " + StatusName + " / " +  LastExecuteStatus;
                    if (LastExecuteStatusEnum.HasValue)
                    {
                        response += " / " + LastExecuteStatusDisplay;
                    }
                    return response;
                }
                
            } 
        }
        public List<Bill> Bills
        {
            get
            {
                // Queries BillManager by this request's ID on every read.
                return BillManager.GetByRequestID(ID);
            }
        }
        public int? PrevStatusID { get; set; }
        public Status PrevStatus
        {
            get
            {
                // Null when PrevStatusID is unset; otherwise looked up the same way as Status.
                if (PrevStatusID != null)
                {
                    return StatusManager.GetByID((int)PrevStatusID);
                }
                return null;
            }
        }
        public int? TraceID { get; set; }
        public string TraceName { get; set; }
        public DateTime? TraceDate { get; set; }
        public string TraceDateStr
        {
            get
            {
                // Gives an empty string when there is no trace date, unlike LoadingDateTimeStr,
                // which falls back to CreateDate.
                if (TraceDate.HasValue)
                {
                    return TraceDate.Value.ToShortDateString() + " " + TraceDate.Value.ToShortTimeString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public int? TraceAuthorID { get; set; }
        public string TraceDescription { get; set; }

        /// <summary>
        /// Статус выполнения последнего задания (ожидает выполнения, выполняется, выполнена)
        /// </summary>
        public string LastExecuteStatus { get; set; }
        /// <summary>
        /// Тип выполнения последнего задания
        /// </summary>
        public CourierTaskStatus? LastExecuteStatusEnum
        {
            get
            {
                // Parses the stored text through CourierTaskManager.GetStatus on every read. Null
                // text gives null; what unmatched text gives depends on that method.
                if (LastExecuteStatus != null)
                {
                    return CourierTaskManager.GetStatus(LastExecuteStatus);
                }
                return null;
            }
        }
        public string LastExecuteStatusDisplay
        {
            get
            {
                // Parses the stored text and has CourierTaskManager format it. With no stored
                // status it returns a fixed "no task" label instead.
                if (LastExecuteStatus != null)
                {
                    return CourierTaskManager.GetStatusStringDisplay(CourierTaskManager.GetStatus(LastExecuteStatus));
                }
                else
                {
                    return "Нет задачи";
                }
            }
        }

        /// <summary>
        /// Number of hours after CreateDate that IsFenceExpired allows. Public field set from the
        /// constructor argument.
        /// </summary>
        public int MaxRequestFenceTimeConstant;

        public bool IsFenceExpired
        {
            get
            {
                bool response = false;
                // Expired only when there is no parsed task status, or the last one is Failure,
                // and more than MaxRequestFenceTimeConstant hours have passed since CreateDate by
                // local DateTime.Now. Example: created at 10:00 with a constant of 24 and no task,
                // it becomes true once 10:00 the next day has passed. A task in any other status
                // keeps it false at any age.
                if (!LastExecuteStatusEnum.HasValue || (LastExecuteStatusEnum.HasValue && LastExecuteStatusEnum == CourierTaskStatus.Failure))
                {
                    if (System.DateTime.Now > this.CreateDate.AddHours(MaxRequestFenceTimeConstant))
                    {
                        response = true;
                    }
                }
                return response;
            }
        }
        public string IsFenceExpiredDisplay
        {
            get
            {
                // Maps the expiry flag to one of two fixed Russian labels.
                if (IsFenceExpired)
                {
                    return "Просрочен";
                }
                else
                {
                    return "Еще не просрочен или забран";
                }                
            }
        }
        public DateTime? UpdateStatusDate;
        public int? FRID;
        public Request(int id, int? clientID, string clientName, DateTime createDate, int placeFromID, RegionsBindingScope placeFromScope, string fromName, int statusID, string statusName, Color statusColor, int userID, int companyID, string companyName, string contactAddress, string contactName, string contactPhone, string contactEMail, string description, DateTime? loadingDateTime, bool isHighPriority, bool statusIsTrace, string statusArticul, bool statusIsActive, int? prevStatusID, int? traceID, string traceName, DateTime? traceDate, int? traceAuthorId, string traceDescription, string lastExecuteStatus, string senderName, int maxrequestfencetimeconstant,int? agentID, string agentName, DateTime? updateStatusDate, int? frId, double? approximateWeight)
        {
            this.ApproximateWeight = approximateWeight;
            this.FRID = frId;
            this.UpdateStatusDate = updateStatusDate;
            this.AgentName = agentName;
            this.AgentID = agentID;
            this.MaxRequestFenceTimeConstant = maxrequestfencetimeconstant;
            this.SenderName = senderName;
            this.ID = id;
            this.ClientID = clientID;
            this.ClientName = clientName;
            this.CreateDate = createDate;
            this.PlaceFromID = placeFromID;
            this.PlaceFromScope = placeFromScope;
            this.FromName = fromName;
            this.StatusID = statusID;
            this.StatusColor = statusColor;
            this.StatusName = statusName;
            this.UserID = userID;
            this.CompanyID = companyID;
            this.CompanyName = companyName;
            this.ContactAddress = contactAddress;
            this.ContactName = contactName;
            this.ContactPhone = contactPhone;
            this.ContactEMail = contactEMail;
            this.Description = description;
            this.LoadingDateTime = loadingDateTime;
            this.IsHighPriority = isHighPriority;
            this.StatusIsTrace = statusIsTrace;
            this.StatusArticul = statusArticul;
            this.StatusIsActive = statusIsActive;
            this.PrevStatusID = prevStatusID;
            this.TraceID = traceID;
            this.TraceName = traceName;
            this.TraceDate = traceDate;
            this.TraceAuthorID = traceAuthorId;
            this.TraceDescription = traceDescription;
            this.LastExecuteStatus = lastExecuteStatus;
        }
        /// <summary>
        /// StatusColor, StatusIsTrace, StatusIsActive and StatusArticul are stored copies set in
        /// the constructor, separate from the Status lookup.
        /// </summary>
        public Color StatusColor { get; set; }
        public bool StatusIsTrace { get; set; }
        public bool StatusIsActive { get; set; }
        public string StatusArticul { get; set; }

        /// <summary>
        /// Nullable, so null means no approximate weight was given.
        /// </summary>
        public Nullable<double> ApproximateWeight;
    }
}

/*
 * One row of the request journal grid. It holds display-ready strings next to the raw values they
 * came from, plus the Request itself for actions on the selected row.
 */
using System;
using System.Linq;
using DaltaNia.Model;
using DaltaNia.Data;
using DaltaNia;

namespace GalreTor.UserControls.RequestControls.ViewModels
{
    public class RequestJournalGridRow
    {
        /// <summary>
        /// ID and IsFenceExpired keep the raw values, and IDDisplay and IsFenceExpiredDisplay hold
        /// the text shown for them. They are set independently, so whoever builds the row keeps
        /// each pair consistent.
        /// </summary>
        public int ID { get; set; }
        public string IDDisplay { get; set; }
        public string Name { get; set; }
        public string Client { get; set; }
        public string RequestStatus { get; set; }
        public string RequestStatusColor { get; set; }

        public string From { get; set; }
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Has no setter and is recomputed from CreateDate on every read with the current culture's
        /// short date pattern, so it always follows CreateDate.
        /// </summary>
        public string CreateDateShort { get { return CreateDate.ToShortDateString(); } }


        public string IsHighPriority { get; set; }

        public string CourierTaskStatus { get; set; }

        public DateTime? LoadingDateTime { get; set; }
        public string ContactAddress { get; set; }

        public bool IsFenceExpired { get; set; }
        public string IsFenceExpiredDisplay { get; set; }

        public string AgentName { get; set; }

        /// <summary>
        /// A reference to the request object the row was built from, kept so the full object can be
        /// reached from the selected row.
        /// </summary>
        public Request Request { get; set; }

        /// <summary>
        /// Assigns all sixteen arguments one-to-one, in parameter order. Nothing is checked or
        /// converted, so null strings and a null request are stored as given.
        /// </summary>
        public RequestJournalGridRow(int id, string idDisplay, string name, string client, string requestStatus, string requestStatusColor, string from, DateTime createDate, string isHighPriority, string courierTaskStatus,
            DateTime? loadingDateTime, string contactAddress, bool isFenceExpired, string isFenceExpiredDisplay, string agentName, Request request)
        {
            ID = id;
            IDDisplay = idDisplay;
            Name = name;
            Client = client;
            RequestStatus = requestStatus;
            RequestStatusColor = requestStatusColor;
            From = from;
            CreateDate = createDate;
            IsHighPriority = isHighPriority;
            CourierTaskStatus = courierTaskStatus;
            LoadingDateTime = loadingDateTime;
            ContactAddress = contactAddress;
            IsFenceExpired = isFenceExpired;
            IsFenceExpiredDisplay = isFenceExpiredDisplay;
            AgentName = agentName;
            Request = request;
        }
    }
}

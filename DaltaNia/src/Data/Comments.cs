/*
 * Holds one comment attached to another business object. The object is identified by ObjectID plus
 * a CommentsScope that says what kind of object it is. The constructor sets every value at once,
 * and the string properties turn the scope, the creation time and the object number into display
 * text.
 */
using System;

namespace DaltaNia.Data
{
    public class Comments
    {
        public int ID { get; set; }
        public int ObjectID { get; set; }
        public CommentsScope Scope { get; set; }
        /// <summary>
        /// Builds a Russian label from the scope and ObjectIDDisplay, not ObjectID. For example,
        /// Scope Invoice with ObjectIDDisplay "17" gives the invoice label followed by "№ 17". A
        /// scope value not listed in the switch leaves the result as an empty string.
        /// </summary>
        public string ScopeStr
        {
            get
            {
                string response = string.Empty;
                switch(Scope)
                {
                    case CommentsScope.Bill :
                        response = "Накладная № " + ObjectIDDisplay;
                    break;
                    case CommentsScope.Consolidation :
                         response = "Консолидация № " + ObjectIDDisplay;
                    break;
                    case CommentsScope.CourierTask :
                         response = "Задача курьеру № " + ObjectIDDisplay;
                    break;
                    case CommentsScope.Request :
                         response = "Заявка № " + ObjectIDDisplay;
                    break;
                    case CommentsScope.Undefined :
                         response = "Неизвестно № " + ObjectIDDisplay;
                    break;
                    case CommentsScope.AgentInvoice :
                         response = "Счет агенту № " + ObjectIDDisplay;
                    break;
                    case CommentsScope.Invoice:
                         response = "Счет № " + ObjectIDDisplay;
                    break;
                }
                return response;
            }
        }

        public int AuthorID { get; set; }
        public string Comment { get; set; }
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Joins the short date and the short time with one space. Both parts are formatted by the
        /// current culture.
        /// </summary>
        public string CreateDateStr
        {
            get
            {
                return CreateDate.ToShortDateString() + " " + CreateDate.ToShortTimeString();
            }
        }
        public bool IsPrivate { get; set; }
        public Comments(int id, int objectId, CommentsScope scope, int authorId, string comment, DateTime createDate, bool isPrivate, string objectIDDisplay)
        {
            this.ID = id;
            this.ObjectID = objectId;
            this.AuthorID = authorId;
            this.Comment = comment;
            this.CreateDate = createDate;
            this.IsPrivate = isPrivate;
            this.Scope = scope;
            this.ObjectIDDisplay = objectIDDisplay;
        }

        /// <summary>
        /// Public field rather than a property, set here only by the constructor. ScopeStr reads it
        /// on every call, so changing it changes the label.
        /// </summary>
        public string ObjectIDDisplay;

    }
}

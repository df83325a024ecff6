/*
 * Holds one history entry: a message about an object identified by ObjectID and a HistoryScope,
 * with its time, an optional author and a flag for client visibility. All values come in through
 * the constructor.
 */
using System;

namespace DaltaNia.Data
{
    public class History
    {
        public int ID { get; set; }
        public int ObjectID { get; set; }
        public string Message { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreateDateStr
        {
            get
            {
                return CreateDate.ToShortDateString() + " " + CreateDate.ToShortTimeString();
            }
        }
        /// <summary>
        /// Nullable, so an entry can be stored with no author.
        /// </summary>
        public int? AuthorID { get; set; }
        public HistoryScope Scope { get; set; }
        public History(int id, int objectId, string message, DateTime createDate, HistoryScope scope, int? authorId, string objectIDDisplay, bool showToClient)
        {
            this.ID = id;
            this.ObjectID = objectId;
            this.Message = message;
            this.CreateDate = createDate;
            this.Scope = scope;
            this.AuthorID = authorId;
            this.ObjectIDDisplay = objectIDDisplay;
            this.ShowToClient = showToClient;
        }
        public string ObjectIDDisplay;
        /// <summary>
        /// Public field stored as given; nothing in this class reads it.
        /// </summary>
        public bool ShowToClient;
    }
}

/*
 * Types for journal messages: event arguments that carry raw text, and an item that stamps its
 * text with its creation time.
 */
using System;
using DaltaNia.Model;

namespace GalreTor
{
    internal class WriteToOperationsJournalEventArgs : EventArgs
    {
        public string Message;

        public WriteToOperationsJournalEventArgs(string message)
        {
            Message = message;
        }
    }

    public class OperationsJournalItem
    {
        protected string _message
        {
            get;
            set;
        }

        public DateTime CreateDate
        {
            get;
            set;
        }

        public OperationsJournalItem(string message)
        {
            _message = message;
            // The stamp is the local time at construction, not the time the item is displayed.
            CreateDate = DateTime.Now;
        }

        public string Message
        {
            get
            {
                // Example: "Done" created at 14:05 reads as the short date, "14:05" and "Done",
                // joined by spaces and formatted in the current culture.
                return CreateDate.ToShortDateString() + " " + CreateDate.ToShortTimeString() + " " + _message;
            }
        }
    }
}

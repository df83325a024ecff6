/*
 * Carries the target object, its TraceScope and the chosen Status from RemoveTrace to TraceRemoved
 * subscribers; RemoveTraceObj is a plain object whose type matches Scope.
 */
using System;

using DaltaNia.Data;

namespace GalreTor.UserControls.Custom
{
    public class RemoveTraceEventArgs : EventArgs
    {
        public TraceScope Scope;
        public Status Status;

        private Object _RemoveTraceObj;
        public Object RemoveTraceObj
        {
            get { return _RemoveTraceObj; }
            set { _RemoveTraceObj = value; }
        }

        public RemoveTraceEventArgs(object removeTraceObj, TraceScope scope, Status status)
        {
            this.RemoveTraceObj = removeTraceObj;
            this.Scope = scope;
            this.Status = status;
        }
    }
}

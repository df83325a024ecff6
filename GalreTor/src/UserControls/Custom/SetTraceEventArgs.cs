/*
 * Carries the target object, its TraceScope and the chosen Trace from SetTrace to TraceSetted
 * subscribers; SetTraceObj is a plain object whose type matches Scope.
 */
using System;

using DaltaNia.Data;

namespace GalreTor.UserControls.Custom
{
    public class SetTraceEventArgs : EventArgs
    {
        public TraceScope Scope;
        public Trace Trace;

        private Object _SetTraceObj;
        public Object SetTraceObj
        {
            get { return _SetTraceObj; }
            set { _SetTraceObj = value; }
        }

        public SetTraceEventArgs(object setTraceObj, TraceScope scope, Trace trace)
        {
            this.SetTraceObj = setTraceObj;
            this.Scope = scope;
            this.Trace = trace;
        }
    }
}

/*
 * Validation holder behind SetTrace's trace combo and comment box, which reports its rules through
 * IDataErrorInfo. The rules stay silent until UseImmidiateValidation is set by a submit. IsError
 * runs the indexer for each public property found by reflection and is true as soon as one returns
 * a message.
 */
using System;

using System.ComponentModel;
using System.Reflection;

namespace GalreTor.UserControls.Custom
{
    public class SetTraceFields : IDataErrorInfo
    {
        /// <summary>
        /// While false, the indexer returns null for every name, so IsError is false too.
        /// </summary>
        public Boolean UseImmidiateValidation = false;

        private String _Comment;
        public String Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }

        private DaltaNia.Data.Trace _Trace;
        public DaltaNia.Data.Trace Trace
        {
            get
            {
                return _Trace;
            }
            set
            {
                _Trace = value;
            }
        }

        public SetTraceFields()
        {
            // Starts with a placeholder Trace with ID 0, so Trace is reported missing until a real
            // trace is bound.
            this._Trace = new DaltaNia.Data.Trace(0, DaltaNia.Data.TraceScope.Request, "Выберите значение", String.Empty, true, 0);
        }

        public Boolean IsError
        {
            get
            {
                Boolean res = false;

                // Besides Comment and Trace, reflection yields IsError, Error and the indexer as
                // Item. None of these has a case, so only the two rules decide.
                PropertyInfo[] pis = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (PropertyInfo pi in pis)
                {
                    if (this[pi.Name] != null)
                    {
                        res = true;
                        break;
                    }
                }

                return res;
            }
        }

        #region IDataErrorInfo Members

        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                if (this.UseImmidiateValidation == false)
                    return null;

                String res = null;

                try
                {
                    switch (columnName)
                    {
                        case "Comment":
                            // Null or empty fails; a comment of only spaces passes here, and
                            // SetTrace trims it later.
                            if (String.IsNullOrEmpty(Comment))
                            {
                                res = "Поле обязательно для заполнения";
                            }
                            break;
                        case "Trace":
                            // A null Trace throws here, and the catch leaves res null, so no
                            // message is reported.
                            if (Trace.ID == 0)
                            {
                                res = "Поле обязательно для заполнения";
                            }
                            break;
                    }
                }
                catch { }

                return res;
            }
        }

        #endregion
    }
}

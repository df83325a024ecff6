/*
 * Validation holder behind RemoveTrace's status combo and comment box, which exposes its rules
 * through IDataErrorInfo. No rule reports anything until UseImmidiateValidation is set, so the
 * form shows no errors before the first submit. IsError asks the indexer about every public
 * property found by reflection and is true on the first message returned.
 */
using System;

using System.ComponentModel;
using System.Reflection;

namespace GalreTor.UserControls.Custom
{
    public class RemoveTraceFields : IDataErrorInfo
    {
        /// <summary>
        /// Off by default; while false, the indexer returns null for every name.
        /// </summary>
        public Boolean UseImmidiateValidation = false;

        private String _Comment;
        public String Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }

        private DaltaNia.Data.Status _Status;
        public DaltaNia.Data.Status Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
            }
        }

        public RemoveTraceFields()
        {
            // Starts with the ID 0 placeholder, so Status fails validation until another status is
            // bound.
            this._Status = new DaltaNia.Data.Status(0, "Выберите значение", String.Empty, true, System.Drawing.Color.Red, false, DaltaNia.Data.StatusScope.Request);
        }

        public Boolean IsError
        {
            get
            {
                Boolean res = false;

                // Reflection also returns IsError, Error and the indexer itself as Item. Those
                // names hit no case and yield null, so Comment and Status are the only rules that
                // count.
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
                            // A null or empty comment is rejected; a comment of only spaces
                            // passes.
                            if (String.IsNullOrEmpty(Comment))
                            {
                                res = "Поле обязательно для заполнения";
                            }
                            break;
                        case "Status":
                            // A null Status throws inside the try, and the catch leaves res null,
                            // so no message is reported for it.
                            if (Status.ID == 0)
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

/*
 * Holds a client selection (a private-person flag and an optional Contragent) and reports
 * per-property validation errors through IDataErrorInfo, but only once UseImmidiateValidation is
 * turned on. A separate EventArgs type carries a selected Contragent.
 */
using System;
using DaltaNia.Data;

namespace GalreTor.UserControls.Custom
{
    public class ClientSelectFields : System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Off by default, so the indexer reports no errors until a caller sets this to true.
        /// </summary>
        public bool UseImmidiateValidation = false;

        private bool? isPrivatePerson;
        public bool? IsPrivatePerson
        {
            get { return this.isPrivatePerson; }
            set { this.isPrivatePerson = value; }
        }

        private Contragent contragent;
        public Contragent Contragent
        {
            get { return this.contragent; }
            set { this.contragent = value; }
        }

        /// <summary>
        /// Starts as not a private person with no contragent, so once validation is enabled the
        /// Contragent property is reported as missing straight away.
        /// </summary>
        public ClientSelectFields()
        {
            this.IsPrivatePerson = false;
            this.Contragent = null;
        }

        public string Error
        {
            // No whole-object error is ever reported; messages come only from the indexer.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                if (!this.UseImmidiateValidation)
                    return null;

                string result = null;

                try
                {
                    switch (columnName)
                    {
                        // Only Contragent is checked; any other column name gets null. A null
                        // IsPrivatePerson is not equal to false, so it produces no error.
                        case nameof(Contragent):
                            // Если это не частное лицо не даем добавлять пустого контрагента
                            if (this.IsPrivatePerson == false && this.Contragent == null)
                            {
                                result = "Поле обязательно для заполнения";
                            }
                            break;
                    }
                }
                catch { }

                // Any exception thrown inside the switch is swallowed, leaving result as null.
                return result;
            }
        }
    }

    /// <summary>
    /// Client can be null, since the constructor stores whatever it is given.
    /// </summary>
    public class ClientSelectEventArgs : System.EventArgs
    {
        private Contragent client;
        public Contragent Client
        {
            get { return this.client; }
            set { this.client = value; }
        }

        public ClientSelectEventArgs(Contragent client)
        {
            this.Client = client;
        }
    }
}

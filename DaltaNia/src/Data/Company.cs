/*
 * Holds one company's record as plain values: a name, two addresses, a director, phone and fax,
 * and code strings stored under the names BIN, INN, KPP, OKPO, NACE, PA, CA and BIC. The
 * constructor takes every value in one call and routes each through its property setter. No setter
 * validates or transforms its input, so null strings and any ID are kept as given. Deletion is
 * soft: a non-null DeleteDate marks the record as removed, and IsDel reads only that. Position is
 * an ordering number, and IsDefault is a flag whose display text comes from IsDefaultStr.
 */
using DaltaNia.Model;
using System;
using System.Data.SqlClient;
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    public class Company
    {
        private int _id;
        private string _name;

        /// <summary>
        /// These six strings are free text, stored without trimming or length limits, and may be
        /// null.
        /// </summary>
        private string _registeredOffice;
        private string _physicalAddress;
        private string _director;
        private string _phone;
        private string _fax;

        private string _bin;
        private string _inn;
        private string _kpp;
        private string _okpo;
        private string _nace;
        private string _pa;
        private string _ca;
        private string _bic;

        /// <summary>
        /// Null means the company is active; any value, even a default DateTime, marks it deleted,
        /// because IsDel checks only HasValue.
        /// </summary>
        private DateTime? _deleteDate;
        /// <summary>
        /// Backing field for Position, a sort number; nothing here enforces uniqueness or a range.
        /// </summary>
        private int _pos;
        /// <summary>
        /// Backing field for IsDefault; nothing in this class stops several companies from being
        /// flagged default at once.
        /// </summary>
        private bool _isDefault;

        public int ID
        {
            get { return _id; }
            set
            {
                _id = value;
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }
        public string RegisteredOffice
        {
            get
            {
                return _registeredOffice;
            }

            set
            {
                _registeredOffice = value;
            }
        }
        public string PhysicalAddress
        {
            get
            {
                return _physicalAddress;
            }

            set
            {
                _physicalAddress = value;
            }
        }
        public string Director
        {
            get
            {
                return _director;
            }

            set
            {
                _director = value;
            }
        }
        public string Phone
        {
            get
            {
                return _phone;
            }

            set
            {
                _phone = value;
            }
        }
        public string Fax
        {
            get
            {
                return _fax;
            }

            set
            {
                _fax = value;
            }
        }

        public string BIN
        {
            get
            {
                return _bin;
            }

            set
            {
                _bin = value;
            }
        }
        public string INN
        {
            get
            {
                return _inn;
            }

            set
            {
                _inn = value;
            }
        }
        public string KPP
        {
            get
            {
                return _kpp;
            }

            set
            {
                _kpp = value;
            }
        }
        public string OKPO
        {
            get
            {
                return _okpo;
            }

            set
            {
                _okpo = value;
            }
        }
        public string NACE
        {
            get
            {
                return _nace;
            }

            set
            {
                _nace = value;
            }
        }
        public string PA
        {
            get
            {
                return _pa;
            }

            set
            {
                _pa = value;
            }
        }
        public string CA
        {
            get
            {
                return _ca;
            }

            set
            {
                _ca = value;
            }
        }
        public string BIC
        {
            get
            {
                return _bic;
            }

            set
            {
                _bic = value;
            }
        }

        public DateTime? DeleteDate
        {
            get
            {
                return _deleteDate;
            }

            set
            {
                _deleteDate = value;
            }
        }
        public int Position
        {
            get
            {
                return _pos;
            }

            set
            {
                _pos = value;
            }
        }

        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }
            set
            {
                _isDefault = value;
            }
        }

        /// <summary>
        /// Derived, not stored: true exactly when DeleteDate has a value, so setting DeleteDate
        /// back to null restores the company with no other change.
        /// </summary>
        public bool IsDel
        {
            get
            {
                if (DeleteDate.HasValue)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Display text for IsDefault: "Да" when true and "Нет" when false. There is no setter, so
        /// change IsDefault instead.
        /// </summary>
        public string IsDefaultStr
        {
            get
            {
                if (_isDefault)
                {
                    return "Да";
                }
                else
                {
                    return "Нет";
                }
            }
        }

        /// <summary>
        /// Arguments map one to one onto the properties in declaration order. ID comes first, and
        /// the three trailing values set soft deletion, ordering and the default flag. Because bin
        /// through bic are all strings, swapping two of them still compiles, so callers must keep
        /// the order.
        /// </summary>
        public Company(int id, string name, string registeredOffice, string physicalAddress, string director, string phone, string fax,
            string bin, string inn, string kpp, string okpo, string nace, string pa, string ca, string bic, DateTime? deleteDate, int position, bool isDefault)
        {
            this.ID = id;
            this.Name = name;
            this.RegisteredOffice = registeredOffice;
            this.PhysicalAddress = physicalAddress;
            this.Director = director;
            this.Phone = phone;
            this.Fax = fax;
            this.BIN = bin;
            this.INN = inn;
            this.KPP = kpp;
            this.OKPO = okpo;
            this.NACE = nace;
            this.PA = pa;
            this.CA = ca;
            this.BIC = bic;
            this.DeleteDate = deleteDate;
            this.Position = position;
            this.IsDefault = isDefault;
        }
    }
}

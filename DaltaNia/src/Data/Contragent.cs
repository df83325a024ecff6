/*
 * A counterparty (agent or client) with its legal details, contacts, roles and place in a parent
 * tree. Most members are plain data copied from the constructor. Each role flag has a "Да"/"Нет"
 * text, and the optional work dates have short-date texts. Company, City and the service bindings
 * are not stored but fetched through their managers each time they are read. JsonIgnore keeps the
 * tree counters, delete date, derived texts and looked-up objects out of Newtonsoft.Json output.
 * ToString returns FullTreeName, so string conversion and list display show the tree name.
 */
using System;
using System.Collections.Generic;
using DaltaNia.Manager;
using DaltaNia.Model;
using Newtonsoft;
using Newtonsoft.Json;
namespace DaltaNia.Data
{
    /// <summary>
    /// Агент/клиент
    /// </summary>
    [Serializable]
    public class Contragent
    {
        /// <summary>
        /// Optional. When it is null, StartWorkDateDisplayShort yields an empty string.
        /// </summary>
        public DateTime? StartWorkDate;

        /// <summary>
        /// Optional, with the same empty-string display rule through EndWorkDateDisplayShort.
        /// </summary>
        public DateTime? EndWorkDate;

        /// <summary>
        /// Учитывать в счетах
        /// </summary>
        public bool AvalToInvoice;

        /// <summary>
        /// Hidden from JSON and set only by the constructor. Nothing in this class recalculates it
        /// when child contragents change.
        /// </summary>
        [JsonIgnore]
        public int SubLevelsTotal;

        /// <summary>
        /// Passed in alongside SubLevelsTotal and, like it, never derived here.
        /// </summary>
        [JsonIgnore]
        public int SubLevelsActive;

        /// <summary>
        /// Returns FullTreeName, not Name, so a display control or string concatenation shows the
        /// tree name. It is null if null was stored.
        /// </summary>
        public override string ToString()
        {
            return FullTreeName;
        }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Родительский контрагент
        /// </summary>
        public int? ParID { get; set; }

        /// <summary>
        /// Псевдоним контрагента
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Полное название контрагента
        /// </summary>
        public string LongName { get; set; }

        /// <summary>
        /// Юр. лицо или Физ. лицо
        /// </summary>
        public bool IsIndividual { get; set; }

        /// <summary>
        /// Описание физ лица
        /// </summary>
        [JsonIgnore]
        public string IsIndividualStr
        {
            // Only two outcomes, since IsIndividual is a plain bool with no unknown state.
            get
            {
                if (IsIndividual)
                {
                    return "Физ. лицо";
                }
                else
                {
                    return "Юр. лицо";
                }
            }
        }

        /// <summary>
        /// Паспорт (только для физ. лиц)
        /// </summary>
        public string Passport { get; set; }

        /// <summary>
        /// Юридический адрес
        /// </summary>
        public string RegisteredOffice { get; set; }

        /// <summary>
        /// Физический адрес
        /// </summary>
        public string PhysicalAddress { get; set; }

        /// <summary>
        /// Руководитель
        /// </summary>
        public string Director { get; set; }

        /// <summary>
        /// Телефон
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// Факс
        /// </summary>
        public string Fax { get; set; }

        /// <summary>
        /// БИН
        /// </summary>
        public string BIN { get; set; }

        /// <summary>
        /// ИНН
        /// </summary>
        public string INN { get; set; }

        /// <summary>
        /// КПП
        /// </summary>
        public string KPP { get; set; }

        /// <summary>
        /// ОКПО
        /// </summary>
        public string OKPO { get; set; }

        /// <summary>
        /// НАСЕ
        /// </summary>
        public string NACE { get; set; }

        /// <summary>
        /// Расчетный счет
        /// </summary>
        public string PA { get; set; }

        /// <summary>
        /// Корр. счет
        /// </summary>
        public string CA { get; set; }

        /// <summary>
        /// БИК
        /// </summary>
        public string BIC { get; set; }

        /// <summary>
        /// Soft-delete marker. IsDel below is true whenever this holds any value, and serialized
        /// output omits it.
        /// </summary>
        [JsonIgnore]
        public DateTime? DeleteDate { get; set; }

        /// <summary>
        /// Идентификатор из справочника городов
        /// </summary>
        public int? CityID { get; set; }


        /// <summary>
        /// Stored and hidden from JSON; nothing else in this class reads it.
        /// </summary>
        [JsonIgnore]
        public int? ContragentTreeID { get; set; }

        /// <summary>
        /// Электроанный адрес
        /// </summary>
        public string EMail { get; set; }

        /// <summary>
        /// Номер договора
        /// </summary>
        public string ContractNumber { get; set; }

        /// <summary>
        /// Компания
        /// </summary>
        public int CompanyID { get; set; }

        /// <summary>
        /// Краткое наименование компании
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Компания
        /// </summary>
        [JsonIgnore]
        public Company Company
        {
            get
            {
                // Fetched from CompanyManager on every read using CompanyID. CompanyName is a
                // separate stored string, and this class does not keep the two in step.
                return CompanyManager.GetById(CompanyID, true);
            }
        }

        [JsonIgnore]
        public bool IsDel
        {
            get
            {
                if (!DeleteDate.HasValue)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }


        [JsonIgnore]
        public City City
        {
            get
            {
                // With no city set it returns null and makes no call to CityManager.
                if (CityID.HasValue)
                {
                    return CityManager.GetById(CityID ?? 0, true);
                }
                else
                {
                    return null;
                }

            }
        }

        [JsonIgnore]
        public List<ContragentServiceBinding> BindingServices
        {
            get
            {
                // Both binding lists call the same manager method with this contragent's ID. The
                // flag is true here and false in BindingServicesOnlyActive. Each read runs a new
                // lookup.
                return ContragentServiceBindingManager.GetByContragentId(this.ID, true);
            }
        }


        [JsonIgnore]
        public List<ContragentServiceBinding> BindingServicesOnlyActive
        {
            get
            {
                return ContragentServiceBindingManager.GetByContragentId(this.ID, false);
            }
        }

        /// <summary>
        /// The four role flags (client, shipper, agent, carrier) are independent bools, so one
        /// contragent may hold several roles at once or none.
        /// </summary>
        public bool IsClient { get; set; }

        [JsonIgnore]
        public string IsClientStr
        {
            // Display text for IsClient. The other role flags and AvalToInvoice use the same fixed
            // "Да"/"Нет" pair.
            get
            {
                if (IsClient)
                {
                    return "Да";
                }
                else
                {
                    return "Нет";
                }
            }
        }


        public bool IsShipper { get; set; }

        [JsonIgnore]
        public string IsShipperStr
        {
            get
            {
                if (IsShipper)
                {
                    return "Да";
                }
                else
                {
                    return "Нет";
                }
            }
        }

        public bool IsAgent { get; set; }

        [JsonIgnore]
        public string IsAgentStr
        {
            get
            {
                if (IsAgent)
                {
                    return "Да";
                }
                else
                {
                    return "Нет";
                }
            }
        }


        public bool IsCarrier { get; set; }

        [JsonIgnore]
        public string IsCarrierStr
        {
            get
            {
                if (IsCarrier)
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
        /// Объявленная стоимость по умолчанию
        /// </summary>
        public double? DefaultDeclaredValue { get; set; }


        /// <summary>
        /// Short date in the current culture, or an empty string when no start date is set.
        /// </summary>
        [JsonIgnore]
        public string StartWorkDateDisplayShort
        {
            get
            {
                if (this.StartWorkDate.HasValue)
                {
                    return this.StartWorkDate.Value.ToShortDateString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Mirrors StartWorkDateDisplayShort for EndWorkDate. It checks no order between the two
        /// dates.
        /// </summary>
        [JsonIgnore]
        public string EndWorkDateDisplayShort
        {
            get
            {
                if (this.EndWorkDate.HasValue)
                {
                    return this.EndWorkDate.Value.ToShortDateString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Not derived from Name or ParID here. Whatever the constructor or a later setter stores
        /// is what ToString shows.
        /// </summary>
        [JsonIgnore]
        public string FullTreeName{get;set;}

        /// <summary>
        /// Display text for the AvalToInvoice field, which, unlike this text, is still written to
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public string AvalToInvoiceStr
        {
            get
            {
                if (AvalToInvoice)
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
        /// Copies each argument into its member without checks. The parameter order does not follow
        /// the member order: longName comes after defaultDeclaredValue, and isShipper is last. Many
        /// neighbouring parameters are strings (bin, inn, kpp, okpo and so on), so a swapped pair
        /// in a positional call still compiles.
        /// </summary>
        public Contragent(
int id,
string name,
bool isIndividual,
string passport,
string registeredOffice,
string physicalAddress,
string director,
string phone,
string fax,
string bin,
string inn,
string kpp,
string okpo,
string nace,
string pa,
string ca,
string bic,
DateTime? deleteDate,
int? cityID,
int? contragentTreeID,
string eMail,
string contractNumber,
int companyID,
string companyName,
bool isClient,
bool isAgent,
bool isCarrier,
double? defaultDeclaredValue,
string longName,
DateTime? startWorkDate,
DateTime? endWorkDate,
int? parID,
string fullTreeName,  
bool avalToInvoice,
int subLevelsTotal,
int subLevelsActive,
bool isShipper
)
        {
            this.IsShipper = isShipper;
            // The tree counters and FullTreeName are taken as given; nothing here checks them
            // against ParID.
            this.SubLevelsActive = subLevelsActive;
            this.SubLevelsTotal = subLevelsTotal;
            this.AvalToInvoice = avalToInvoice;
            this.FullTreeName = fullTreeName;
            this.ParID = parID;
            this.StartWorkDate = startWorkDate;
            this.EndWorkDate = endWorkDate;
            this.LongName = longName;
            this.ID = id;
            this.Name = name;
            this.IsIndividual = isIndividual;
            this.Passport = passport;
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
            // A non-null deleteDate makes IsDel true for the new object at once.
            this.DeleteDate = deleteDate;
            this.CityID = cityID;
            this.ContragentTreeID = contragentTreeID;
            this.EMail = eMail;
            this.ContractNumber = contractNumber;
            // Only the ID is kept. The Company property resolves it on demand, while companyName
            // is stored separately as given.
            this.CompanyID = companyID;
            this.CompanyName = companyName;
            this.IsClient = isClient;
            this.IsAgent = isAgent;
            this.IsCarrier = isCarrier;
            this.DefaultDeclaredValue = defaultDeclaredValue;
        }
    }
}

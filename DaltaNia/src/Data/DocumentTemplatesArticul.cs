#pragma warning disable 1591

namespace DaltaNia.Data
{
    /// <summary>
    /// Identifies each document template. The summaries give the printed form each one produces.
    /// Members are numbered from zero in declaration order, so inserting or reordering shifts every
    /// later value. Bill, BillDouble and BillLabel are the bill forms. The ConstantsArticul
    /// settings ContragentPrintDoubleBill and ContragentPrintBillLabel cover double bill printing
    /// and package labels. Templates for courier tasks, consolidations, reports and file loading
    /// follow in groups. The last two members are catalogs and address book templates for loading.
    /// New templates belong at the end.
    /// </summary>
    public enum DocumentTemplatesArticul
    {
        /// <summary>
        /// Заявка на группу перевозок в один пункт
        /// </summary>
        MassRequestToSingleReceiver,
        /// <summary>
        /// БЛАНК НАКЛАДНОЙ
        /// </summary>
        Bill,
        /// <summary>
        /// БЛАНК НАКЛАДНОЙ 2 экземпляра
        /// </summary>
        BillDouble,
        /// <summary>
        /// Наклейка на упак. БЛАНК
        /// </summary>
        BillLabel,
        /// <summary>
        /// Просроченные накладные
        /// </summary>
        BillShippingExpired,
        /// <summary>
        /// Закрытые накладные
        /// </summary>
        BillShippingDeliveryExpired,
        /// <summary>
        /// Маршрутный лист доставка
        /// </summary>
        CourierTaskRoutingSheetDelivery,
        /// <summary>
        /// Маршрутный лист забор
        /// </summary>
        CourierTaskRoutingSheetFence,
        /// <summary>
        /// Отчет калькулятора
        /// </summary>
        CalculatorReport,
        /// <summary>
        /// Манифест
        /// </summary>
        ConsolidationManifest,
        /// <summary>
        /// Бланк ТТН
        /// </summary>
        ConsolidationTTN,
        /// <summary>
        /// Наклейка на упаковку
        /// </summary>
        ConsolidationLabel,
        /// <summary>
        /// ТТН Внуково
        /// </summary>
        ConsolidationVnukovoCargo,
        /// <summary>
        /// Оповещение о доставке
        /// </summary>
        Invoice,
        /// <summary>
        /// Заявка (в эксель)
        /// </summary>
        AgentInvoice,
        /// <summary>
        /// Реестр накладных для выполнения клиента
        /// </summary>
        ClientReportBills,
        /// <summary>
        /// Отчет по накладным c оплатой курьеру
        /// </summary>
        ReportPayByReciver,
        /// <summary>
        /// Отчет по накладным к выдаче
        /// </summary>
        ReportSendToAgent,
        /// <summary>
        /// Реестр накладных для загрузки базы
        /// </summary>
        BillAddFromFile,
        /// <summary>
        /// Реестр пустых накладных
        /// </summary>
        ReportEmptyBills,
        /// <summary>
        /// Наличие
        /// </summary>
        ReportActiveBills,
        /// <summary>
        /// Страны, регионы, населенные пункты
        /// </summary>
        CountryRegionCityCatalog,
        /// <summary>
        /// Адресная книга клиента(для загрузки)
        /// </summary>
        AddressBookAddFromFile,
    }
}

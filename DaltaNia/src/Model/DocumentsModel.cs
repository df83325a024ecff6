/*
 * Builds a Documents object by routing a payload to one builder chosen by a template scope and a
 * template articul. The payload arrives as an object and is cast with "as" to the type that
 * builder expects: a Bill, a List of Bill, an Invoice, an AgentInvoice or a string-keyed
 * dictionary. If the scope and articul pair matches no case, no builder runs and null is returned.
 * The static constructor registers extra code pages once, before any member of the class is first
 * used.
 */
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Data.Common;
using DaltaNia.Data;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using BarcodeLib;
using System.Web;
using System.Drawing.Imaging;

namespace DaltaNia.Model
{
	public partial class DocumentsModel
	{
		/// <summary>
		/// The CSV reports write code page 1251, which .NET offers only through this provider.
		/// </summary>
		static DocumentsModel()
		{
			System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
		}

		/// <summary>
		/// The articul only means something inside its scope, because each scope has its own inner
		/// switch. A wrong payload type is not caught here: "as" hands the builder null instead of
		/// throwing.
		/// </summary>
		public static Documents CreateDocument(object documentData, DocumentTemplatesScope scope, DocumentTemplatesArticul articul)
		{
			// Stays null unless a case below assigns it, so unmatched pairs fall through to the
			// return as null.
			Documents doc = null;

			switch (scope)
			{
				case DocumentTemplatesScope.Bill:
					switch (articul)
					{
						case DocumentTemplatesArticul.Bill:
							doc = CreateBill(documentData as Bill, scope, articul);
							break;
						case DocumentTemplatesArticul.BillDouble:
							doc = CreateBillDouble(documentData as Bill, scope, articul);
							break;
						// One articul serves both a single label and a batch of labels, and the
						// payload's runtime type decides which one is built.
						case DocumentTemplatesArticul.BillLabel:
							// The test is for the exact type Bill. Any other payload, including a
							// subclass of Bill, is cast to List of Bill. A null payload throws
							// here, because GetType is called on it.
							if (documentData.GetType() == typeof(Bill))
								doc = CreateBillLabel(documentData as Bill, scope, articul);
							else
								doc = CreateMassBillLabel(documentData as List<Bill>, scope, articul);
							break;
						case DocumentTemplatesArticul.BillAddFromFile:
							// From here on the Bill cases take a loosely typed dictionary rather
							// than a Bill, so the keys the builder reads must be present.
							doc = CreateAddBillFromFile(documentData as Dictionary<string, object>, scope, articul);
							break;
						case DocumentTemplatesArticul.BillShippingExpired:
							doc = CreateBillShippingExpired(documentData as Dictionary<string, object>, scope, articul);
							break;
						case DocumentTemplatesArticul.BillShippingDeliveryExpired:
							doc = CreateBillShippingDeliveryExpired(documentData as Dictionary<string, object>, scope, articul);
							break;
						default:
							break;
					}
					break;
				case DocumentTemplatesScope.Consolidation:
					switch (articul)
					{
						case DocumentTemplatesArticul.ConsolidationManifest:
							doc = CreateConsolidationManifest(documentData as Dictionary<string, object>, scope, articul);
							break;
						case DocumentTemplatesArticul.ConsolidationTTN:
							doc = CreateConsolidationTTN(documentData as Dictionary<string, object>, scope, articul);
							break;
						case DocumentTemplatesArticul.ConsolidationLabel:
							doc = CreateConsolidationLabel(documentData as Dictionary<string, object>, scope, articul);
							break;
						case DocumentTemplatesArticul.ConsolidationVnukovoCargo:
							doc = CreateConsolidationVnukovoCargo(documentData as Dictionary<string, object>, scope, articul);
							break;
						default:
							break;
					}
					break;
				case DocumentTemplatesScope.CourierTask:
					switch (articul)
					{
						case DocumentTemplatesArticul.CourierTaskRoutingSheetDelivery:
							// Courier-task and report builders get only the articul and no scope,
							// unlike the Bill and consolidation builders above.
							doc = CreateCourierTaskRoutingSheetDelivery(documentData as Dictionary<string, object>, articul);
							break;
						case DocumentTemplatesArticul.CourierTaskRoutingSheetFence:
							doc = CreateCourierTaskRoutingSheetFence(documentData as Dictionary<string, object>, articul);
							break;
						default:
							break;
					}
					break;
				case DocumentTemplatesScope.Report:
					switch (articul)
					{
						case DocumentTemplatesArticul.ClientReportBills:
							doc = CreateClientReportBills(documentData as Dictionary<string, object>, articul);
							break;
						case DocumentTemplatesArticul.ReportPayByReciver:
							doc = CreateReportPayByReciver(documentData as Dictionary<string, object>, articul);
							break;
						case DocumentTemplatesArticul.ReportSendToAgent:
							doc = CreateReportSendToAgent(documentData as Dictionary<string, object>, articul);
							break;
						case DocumentTemplatesArticul.ReportEmptyBills:
							doc = CreateReportEmptyBills(documentData as Dictionary<string, object>, articul);
							break;
						case DocumentTemplatesArticul.ReportActiveBills:
							doc = CreateReportActiveBills(documentData as Dictionary<string, object>, articul);
							break;
						default:
							break;
					}
					break;
				case DocumentTemplatesScope.Request:

					break;
				case DocumentTemplatesScope.Other:
					switch (articul)
					{
						case DocumentTemplatesArticul.CalculatorReport:
							// In the Other, Invoice and AgentInvoice scopes the builders take
							// articul before scope, the reverse of the Bill and consolidation
							// calls. Keep this order when adding cases.
							doc = CreateCalculatorReport(documentData as Dictionary<string, object>, articul, scope);
							break;
						case DocumentTemplatesArticul.CountryRegionCityCatalog:
							doc = CreateCountryRegionCityCatalog(documentData as Dictionary<string, object>, articul, scope);
							break;
						case DocumentTemplatesArticul.AddressBookAddFromFile:
							doc = CreateAddressBookAddFromFile(documentData as Dictionary<string, object>, articul, scope);
							break;
						default:
							break;
					}
					break;
				case DocumentTemplatesScope.Invoice:
					switch (articul)
					{
						case DocumentTemplatesArticul.Invoice:
							doc = CreateInvoice(documentData as Invoice, articul, scope);
							break;
						default:
							break;
					}
					break;
				case DocumentTemplatesScope.AgentInvoice:
					switch (articul)
					{
						case DocumentTemplatesArticul.AgentInvoice:
							doc = CreateAgentInvoice(documentData as AgentInvoice, articul, scope);
							break;
						default:
							break;
					}
					break;
				default:
					break;
			}

			// Callers must handle null, which comes back for any unmatched pair or for a builder
			// that itself returns null.
			return doc;
		}
	}
}

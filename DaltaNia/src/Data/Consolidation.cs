using System;
using System.Collections.Generic;
using DaltaNia.Data;
using DaltaNia.Model;
using DaltaNia.Manager;
using System.Drawing;
using DaltaNia.Utils;

namespace DaltaNia.Data
{
	/// <summary>
	/// Класс-бизнесс-объект грузо-места
	/// </summary>
	public class Consolidation
	{
		private int? _shipperID;
		private int _id;
		private int? _frID;
		private string _sealNumber;
		private int _placeFromID;
		private RegionsBindingScope _placeFromScope;
		private string _placeFromName;
		private int _placeToID;
		private RegionsBindingScope _placeToScope;
		private string _placeToName;
		private double _weight;
		private DateTime _createDate;
		private int _storekeeperID;
		private string _description;
		private int _numberOfSeats;
		private int _statusID;
		private string _statusName;
		private Color _statusColor;
		private bool _statusIsTrace;
		private bool _statusIsActive;
		private string _statusArticul;
		private int _agentID;
		private string _agentName;
		private int? _carrierID;
		private string _carrierName;
		private double? _price;
		private int? _routeTypeID;
		private string _routeTypeName;
		private int? _deliveryTimeMin;
		private int? _deliveryTimeMax;
		private int? _minWeight;
		private double? _minWeightPrice;
		private double? _step;
		private double? _stepPrice;
		private string _carrierBillID;
		private int? _prevStatusID;
		private int? _traceID;
		private string _traceName;
		private DateTime? _traceDate;
		private int? _traceAuthorID;
		private string _traceDescription;

		/// <summary>
		/// Строка для поиска
		/// </summary>
		public string SearchString { get {
				// Null parts concatenate as empty text, so the string keeps all its separating
				// spaces even when fields are missing. If a field is added here, the search
				// results of every caller that matches against this string will change.
				return ID+" "+SealNumber+" "+PlaceFromName+" "+PlaceToName+" "+Description+" "+StatusName+" "+AgentName+" "+CarrierName+" "+RouteTypeName+" "+CarrierBillID+" "+TraceName;
			} }

		/// <summary>
		/// Идентификатор отправителя доставки
		/// </summary>
		public int? ShipperID
		{
			get => _shipperID;
			set => _shipperID = value;
		}

		/// <summary>
		/// идентификатор объекта
		/// </summary>
		public int ID { get => _id; set => _id = value; }

		/// <summary>
		/// идентификатор объекта MS
		/// </summary>
		public int? FRID { get => _frID; set => _frID = value; }

		/// <summary>
		/// номер пломбы
		/// </summary>
		public string SealNumber { get => _sealNumber; set => _sealNumber = value; }

		/// <summary>
		/// идентификатор места отправления
		/// </summary>
		public int PlaceFromID { get => _placeFromID; set => _placeFromID = value; }

		/// <summary>
		/// тип места отправления
		/// </summary>
		public RegionsBindingScope PlaceFromScope { get => _placeFromScope; set => _placeFromScope = value; }

		/// <summary>
		/// наименование места отправления
		/// </summary>
		public string PlaceFromName { get => _placeFromName; set => _placeFromName = value; }

		/// <summary>
		/// идентификатор места назначения
		/// </summary>
		public int PlaceToID { get => _placeToID; set => _placeToID = value; }

		/// <summary>
		/// тип места назначения
		/// </summary>
		public RegionsBindingScope PlaceToScope { get => _placeToScope; set => _placeToScope = value; }

		/// <summary>
		/// наименование места назначения
		/// </summary>
		public string PlaceToName { get => _placeToName; set => _placeToName = value; }

		/// <summary>
		/// вес грузо-места
		/// </summary>
		public double Weight { get => _weight; set => _weight = value; }

		/// <summary>
		/// дата формирования
		/// </summary>
		public DateTime CreateDate { get => _createDate; set => _createDate = value; }

		/// <summary>
		/// дата формирования timestamp
		/// </summary>
		public double CreateDateTimestamp
		{
			get
			{
				return Utils.Utils.GetTimeStamp(CreateDate);
			}
		}

		//дата-время отправки timestamp
		/// <summary>
		/// TransitDateTimeTimestamp
		/// </summary>
		public double TransitDateTimeTimestamp
		{
			get
			{
				// A shipment that has not been dispatched yields 0 rather than a timestamp, so
				// sorting by this value puts such rows at one end.
				if (TransitDateTime.HasValue)
				{
					return Utils.Utils.GetTimeStamp(TransitDateTime.Value);
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Дата-время отправки полная строка для отображения
		/// </summary>
		public string TransitDateTimeDisplayFull
		{
			get
			{
				// The short date and time formats follow the current culture. An undispatched
				// shipment shows as an empty string.
				if (TransitDateTime.HasValue)
				{
					return TransitDateTime.Value.ToShortDateString() + " " +
					TransitDateTime.Value.ToShortTimeString();
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// дата-время отправки
		/// </summary>
		public DateTime? TransitDateTime;

		/// <summary>
		/// идентификатор кладовщика
		/// </summary>
		public int StorekeeperID { get => _storekeeperID; set => _storekeeperID = value; }

		/// <summary>
		/// Имя кладовщика
		/// </summary>
		public string StorekeeperName
		{
			get
			{
				// This fallback is returned both when no user is found and when the lookup throws,
				// because the exception is swallowed. Each read runs a new lookup through
				// UsersModel.
				string result = "Пользователь не найден";
				try
				{
					User user = UsersModel.GetByUserID(StorekeeperID);
					if (user != null)
					{
						result = user.DisplayName;
					}
				}
				catch
				{
				}
				return result;
			}
		}

		/// <summary>
		/// примечание
		/// </summary>
		public string Description { get => _description; set => _description = value; }

		/// <summary>
		/// кол-во мест
		/// </summary>
		public int NumberOfSeats { get => _numberOfSeats; set => _numberOfSeats = value; }

		/// <summary>
		/// идентификатор статуса
		/// </summary>
		public int StatusID { get => _statusID; set => _statusID = value; }

		/// <summary>
		/// статус
		/// </summary>
		public Status Status
		{
			get
			{
				// The status is looked up again on every read; it is not cached. StatusName,
				// StatusColor, StatusIsTrace, StatusIsActive and StatusArticul are separate copies
				// set through the constructor, so they can differ from what this lookup returns.
				return StatusManager.GetByID(StatusID);
			}
		}

		/// <summary>
		/// наименование статуса
		/// </summary>
		public string StatusName { get => _statusName; set => _statusName = value; }

		/// <summary>
		/// цвет статуса
		/// </summary>
		public Color StatusColor { get => _statusColor; set => _statusColor = value; }

		//Статус это трэйс
		/// <summary>
		/// StatusIsTrace
		/// </summary>
		public bool StatusIsTrace { get => _statusIsTrace; set => _statusIsTrace = value; }

		//статус - активен
		/// <summary>
		/// StatusIsActive
		/// </summary>
		public bool StatusIsActive { get => _statusIsActive; set => _statusIsActive = value; }

		//артикул статуса
		/// <summary>
		/// StatusArticul
		/// </summary>
		public string StatusArticul { get => _statusArticul; set => _statusArticul = value; }

		/// <summary>
		/// список предъявочных документов
		/// </summary>
		public List<BillInConsolidation> BillsInConsolidation
		{
			get
			{
				// Each read calls the manager and returns a new list for the current ID. Callers
				// that need the list more than once should keep it in a local variable.
				return BillInConsolidationManager.GetByConsolidationID(ID);
			}
		}

		/// <summary>
		/// список специальных отметок
		/// </summary>
		public List<ConsolidationSpecialMarking> SpecialMarkings
		{
			get
			{
				// As with BillsInConsolidation, every read makes a new manager call keyed by ID.
				return ConsolidationSpecialMarkingManager.GetByConsolidationID(ID);
			}
		}

		/// <summary>
		/// название места
		/// </summary>
		public string Name
		{
			get
			{
				// The date part uses the current culture's short date format.
				return "Из " + PlaceFromName + " / в " + PlaceToName + " / от " + CreateDate.ToShortDateString();
			}
		}

		//информация о доставке
		/// <summary>
		/// идентификатор агента
		/// </summary>
		public int AgentID { get => _agentID; set => _agentID = value; }

		/// <summary>
		/// наименование агента
		/// </summary>
		public string AgentName { get => _agentName; set => _agentName = value; }

		/// <summary>
		/// идентификатор ТК
		/// </summary>
		public int? CarrierID { get => _carrierID; set => _carrierID = value; }

		/// <summary>
		/// наименование ТК
		/// </summary>
		public string CarrierName { get => _carrierName; set => _carrierName = value; }

		/// <summary>
		/// стоимость отправки
		/// </summary>
		public double? Price { get => _price; set => _price = value; }

		/// <summary>
		/// идентификатор типа маршрута
		/// </summary>
		public int? RouteTypeID { get => _routeTypeID; set => _routeTypeID = value; }

		/// <summary>
		/// наименование типа маршрута
		/// </summary>
		public string RouteTypeName { get => _routeTypeName; set => _routeTypeName = value; }

		/// <summary>
		/// минимальное время доставки
		/// </summary>
		public int? DeliveryTimeMin { get => _deliveryTimeMin; set => _deliveryTimeMin = value; }

		/// <summary>
		/// максимальное время доставки
		/// </summary>
		public int? DeliveryTimeMax { get => _deliveryTimeMax; set => _deliveryTimeMax = value; }

		/// <summary>
		/// DeliveryTimeStr
		/// </summary>
		public string DeliveryTimeStr
		{
			get
			{
				if (DeliveryTimeMin.HasValue && DeliveryTimeMax.HasValue)
				{
					// The two values are joined only by a space, for example "3 5". If either
					// bound is null the result is empty.
					return DeliveryTimeMin.ToString() + " " + DeliveryTimeMax.ToString();
				}
				else
				{
					return string.Empty;
				}
			}
		}

		//тариф
		/// <summary>
		/// минимальный вес
		/// </summary>
		public int? MinWeight { get => _minWeight; set => _minWeight = value; }

		/// <summary>
		/// цена за минимальный вес
		/// </summary>
		public double? MinWeightPrice { get => _minWeightPrice; set => _minWeightPrice = value; }

		/// <summary>
		/// шаг расчета
		/// </summary>
		public double? Step { get => _step; set => _step = value; }

		/// <summary>
		/// цена за шаг
		/// </summary>
		public double? StepPrice { get => _stepPrice; set => _stepPrice = value; }

		/// <summary>
		/// номер накладной ТК
		/// </summary>
		public string CarrierBillID { get => _carrierBillID; set => _carrierBillID = value; }

		//предыдущий статус
		/// <summary>
		/// PrevStatusID
		/// </summary>
		public int? PrevStatusID { get => _prevStatusID; set => _prevStatusID = value; }

		/// <summary>
		/// PrevStatus
		/// </summary>
		public Status PrevStatus
		{
			get
			{
				// When PrevStatusID is null the result is null without calling StatusManager.
				if (PrevStatusID != null)
				{
					return StatusManager.GetByID((int)PrevStatusID);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// TraceID
		/// </summary>
		public int? TraceID { get => _traceID; set => _traceID = value; }

		/// <summary>
		/// Trace
		/// </summary>
		public Trace Trace
		{
			get
			{
				// When TraceID is null the result is null without calling TraceManager. TraceName,
				// TraceDate, TraceAuthorID and TraceDescription are stored separately and are not
				// taken from this lookup.
				if (TraceID != null)
				{
					return TraceManager.GetByID((int)TraceID);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// TraceName
		/// </summary>
		public string TraceName { get => _traceName; set => _traceName = value; }

		/// <summary>
		/// TraceDate
		/// </summary>
		public DateTime? TraceDate { get => _traceDate; set => _traceDate = value; }

		/// <summary>
		/// TraceDateStr
		/// </summary>
		public string TraceDateStr
		{
			get
			{
				if (TraceDate != null)
				{
					return TraceDate.Value.ToShortDateString() + " " + TraceDate.Value.ToShortTimeString();
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// TraceAuthorID
		/// </summary>
		public int? TraceAuthorID { get => _traceAuthorID; set => _traceAuthorID = value; }

		/// <summary>
		/// TraceDescription
		/// </summary>
		public string TraceDescription { get => _traceDescription; set => _traceDescription = value; }

		//габариты
		/// <summary>
		/// Width
		/// </summary>
		public double Width;
		/// <summary>
		/// Height
		/// </summary>
		public double Height;
		/// <summary>
		/// Length
		/// </summary>
		public double Length;

		/// <summary>
		/// LWHString
		/// </summary>
		public string LWHString
		{
			get
			{
				// The order is Length x Width x Height, which differs from the order in which the
				// fields are declared and passed. The numbers are formatted with the current
				// culture, so 1.5 can appear as "1,5".
				return Length + "x" + Width + "x" + Height;
			}
		}

		//дата закрытия доставки
		/// <summary>
		/// CloseDate
		/// </summary>
		public DateTime? CloseDate;

		/// <summary>
		/// CloseDateTimestamp
		/// </summary>
		public double CloseDateTimestamp
		{
			get
			{
				// An open shipment yields 0, in the same way as TransitDateTimeTimestamp.
				if (CloseDate != null)
				{
					return Utils.Utils.GetTimeStamp((DateTime)CloseDate);
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// IsExpired
		/// </summary>
		public bool IsExpired
		{
			get
			{
				// An inactive status with no close date never counts as overdue. An inactive
				// status that does have a CloseDate still goes through the check below.
				if (StatusIsActive == false && CloseDate == null)
				{
					return false; //неактивна и не закрыта
				}
				// Overdue means more than DeliveryTimeMax days have passed since dispatch,
				// measured in hours. Example: dispatched at 10:00 on day 1 with DeliveryTimeMax =
				// 3 gives a limit of 72 hours, so the shipment becomes overdue after 10:00 on day
				// 4. A closed shipment is measured up to CloseDate, so its result stays fixed; an
				// open one is measured up to the local current time, so the result changes over
				// time.
				if (TransitDateTime != null)
				{
					DateTime endTime = DateTime.Now;
					if (CloseDate != null)
					{
						endTime = (DateTime)CloseDate;
					}
					DateTime startTime = (DateTime)TransitDateTime;
					double totalHours = (endTime - startTime).TotalHours;
					// When DeliveryTimeMax is null there is no limit, so the shipment is never
					// overdue. Without a TransitDateTime the result is false whatever the other
					// dates are.
					if (DeliveryTimeMax.HasValue && totalHours > DeliveryTimeMax.Value * 24)
					{
						return true; //просрочена
					}
				}
				return false;
			}
		}

		/// <summary>
		/// IsExpiredDisplay
		/// </summary>
		public string IsExpiredDisplay
		{
			get
			{
				// This text covers every case where IsExpired is false, including a shipment that
				// was never dispatched and an inactive one, so the two cases cannot be told apart
				// from the text alone.
				if (IsExpired == true)
				{
					return "Доставка просрочена";
				}
				else
				{
					return "Еще не просрочена или не отправлена";
				}
			}
		}

		/// <summary>
		/// конструктор
		/// </summary>
		/// <param name="id"></param>
		/// <param name="sealNumber"></param>
		/// <param name="placeFromID"></param>
		/// <param name="placeFromScope"></param>
		/// <param name="placeFromName"></param>
		/// <param name="placeToID"></param>
		/// <param name="placeToScope"></param>
		/// <param name="placeToName"></param>
		/// <param name="weight"></param>
		/// <param name="createDate"></param>
		/// <param name="storekeeperID"></param>
		/// <param name="description"></param>
		/// <param name="numberOfSeats"></param>
		/// <param name="statusID"></param>
		/// <param name="statusName"></param>
		/// <param name="statusColor"></param>
		/// <param name="statusIsActive"></param>
		/// <param name="statusIsTrace"></param>
		/// <param name="statusArticul"></param>
		/// <param name="agentId"></param>
		/// <param name="agentName"></param>
		/// <param name="carrierId"></param>
		/// <param name="carrierName"></param>
		/// <param name="price"></param>
		/// <param name="routeTypeId"></param>
		/// <param name="routeTypeName"></param>
		/// <param name="deliveryTimeMin"></param>
		/// <param name="deliveryTimeMax"></param>
		/// <param name="minWeight"></param>
		/// <param name="minWeightPrice"></param>
		/// <param name="step"></param>
		/// <param name="stepPrice"></param>
		/// <param name="carrierBillId"></param>
		/// <param name="prevStatusId"></param>
		/// <param name="traceId"></param>
		/// <param name="traceName"></param>
		/// <param name="traceDate"></param>
		/// <param name="traceAuthorId"></param>
		/// <param name="traceDescription"></param>
		/// <param name="transitDateTime"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="length"></param>
		/// <param name="closeDate"></param>
		/// <param name="frId"></param>
		/// <param name="shipperID"></param>
		public Consolidation(int id, string sealNumber, int placeFromID, RegionsBindingScope placeFromScope, string placeFromName, int placeToID, RegionsBindingScope placeToScope, string placeToName, double weight, DateTime createDate, int storekeeperID, string description, int numberOfSeats, int statusID, string statusName, Color statusColor, bool statusIsActive, bool statusIsTrace, string statusArticul, int agentId, string agentName, int? carrierId, string carrierName, double? price, int? routeTypeId, string routeTypeName, int? deliveryTimeMin, int? deliveryTimeMax, int? minWeight, double? minWeightPrice, double? step, double? stepPrice, string carrierBillId, int? prevStatusId, int? traceId, string traceName, DateTime? traceDate, int? traceAuthorId, string traceDescription, DateTime? transitDateTime, double width, double height, double length, DateTime? closeDate, int? frId, int? shipperID)
		{
			// All members are set straight from the arguments with no checks, so nulls and
			// out-of-range values are stored as given. The public fields TransitDateTime,
			// CloseDate, Width, Height and Length can also be changed later without going through
			// a property.
			ShipperID = shipperID;
			FRID = frId;
			CloseDate = closeDate;
			Width = width;
			Height = height;
			Length = length;
			TransitDateTime = transitDateTime;
			CarrierBillID = carrierBillId;
			MinWeight = minWeight;
			MinWeightPrice = minWeightPrice;
			Step = step;
			StepPrice = stepPrice;
			CarrierID = carrierId;
			CarrierName = carrierName;
			Price = price;
			RouteTypeID = routeTypeId;
			RouteTypeName = routeTypeName;
			DeliveryTimeMin = deliveryTimeMin;
			DeliveryTimeMax = deliveryTimeMax;
			AgentID = agentId;
			AgentName = agentName;
			PlaceFromName = placeFromName;
			PlaceToName = placeToName;
			ID = id;
			SealNumber = sealNumber;
			PlaceFromID = placeFromID;
			PlaceFromScope = placeFromScope;
			PlaceToID = placeToID;
			PlaceToScope = placeToScope;
			Weight = weight;
			CreateDate = createDate;
			StorekeeperID = storekeeperID;
			Description = description;
			NumberOfSeats = numberOfSeats;
			StatusID = statusID;
			StatusName = statusName;
			StatusColor = statusColor;
			StatusIsActive = statusIsActive;
			StatusIsTrace = statusIsTrace;
			StatusArticul = statusArticul;
			PrevStatusID = prevStatusId;
			TraceID = traceId;
			TraceName = traceName;
			TraceDate = traceDate;
			TraceAuthorID = traceAuthorId;
			TraceDescription = traceDescription;
		}

	}



	/// <summary>
	/// ConsolidationSpecialMarking
	/// </summary>
	public class ConsolidationSpecialMarking
	{
		private int _id;
		private string _name;
		private SpecialMarkingTypes _type;

		/// <summary>
		/// выводит имя
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Returns Name, so list controls show the marking's name, and show nothing when Name
			// is null.
			return Name;
		}

		/// <summary>
		/// id
		/// </summary>
		public int ID { get => _id; set => _id = value; }

		/// <summary>
		/// краткое название
		/// </summary>
		public string Name { get => _name; set => _name = value; }

		/// <summary>
		/// тип отметки
		/// </summary>
		public SpecialMarkingTypes Type { get => _type; set => _type = value; }

		/// <summary>
		/// конструктор
		/// </summary>
		/// <param name="id"></param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		public ConsolidationSpecialMarking(int id, string name, SpecialMarkingTypes type)
		{
			ID = id;
			Name = name;
			Type = type;
		}
	}
	
}

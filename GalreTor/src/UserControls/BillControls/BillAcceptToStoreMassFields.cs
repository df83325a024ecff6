/*
 * Holds the state behind the mass-accept control and the row type its grid shows.
 * BillAcceptToStoreMassFields keeps the list of added rows and answers IDataErrorInfo queries. It
 * reports an error only for an empty AddedBills, and only after UseImmidiateValidation has been
 * switched on. BillAcceptToStore copies display fields of a bill into strings and adds RealWeight
 * and RealNumberOfSeats, which the grid edits and the accept button parses.
 */
namespace GalreTor.UserControls.BillControls {
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Reflection;

	public class BillAcceptToStoreMassFields : IDataErrorInfo {

		public BillAcceptToStoreMass Form;
		public bool UseImmidiateValidation;
		private List<BillAcceptToStore> _addedBills;

		public List<BillAcceptToStore> AddedBills {
			get { return _addedBills; }
			// The setter only swaps the reference; the control calls RefreshGrid itself after
			// assigning.
			set {
				_addedBills = value;
			}
		}

		#region Constructor

		public BillAcceptToStoreMassFields(BillAcceptToStoreMass form) {
			Form = form;
			AddedBills = new List<BillAcceptToStore>();
		}

		#endregion

		#region IDataErrorInfo members

		/// <summary>
		/// Not used. All validation happens in the indexer.
		/// </summary>
		public string Error {
			get { return null; }
		}

		/// <summary>
		/// True, if any public property has a validation error.
		/// </summary>
		public bool IsError {
			get {
				bool isError = false;
				// Each public instance property name is passed to the indexer, and every name but
				// AddedBills falls to the default case and gives null. IsError is therefore true
				// only for an empty list with immediate validation on.
				PropertyInfo[] PInfos = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
				foreach (PropertyInfo pi in PInfos) {
					if (this[pi.Name] != null) {
						isError = true;
						break;
					}
				}
				return isError;
			}
		}

		/// <summary>
		/// Implements Validation process which are all field's rules. 
		/// </summary>
		public string this[string columnName] {
			get {
				// Until ForceValidate sets this flag, every column reports no error, so a fresh
				// form shows no message for its empty list.
				if (UseImmidiateValidation) {
					string result = null;
					try {
						switch (columnName) {
							case "AddedBills":
								if (AddedBills.Count == 0) {
									result = "Необходимо выбрать хотя бы одну накладную";
								}
								break;
							default:
								break;
						}
					}
					catch {
					}
					return result;
				}
				else {
					return null;
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Строка накладной для приема на склад
	/// </summary>
	public class BillAcceptToStore 
	{
		private DaltaNia.Data.Bill _bill;
		private string _realWeight;
		private string _realNumberOfSeats;
		private int _id;
		private string _idPub;
		private string _isHighPriority;
		private string _contactName;
		private string _placeToNameShort;
		private string _cargoTypeName;
		private string _numberOfSeats;
		private string _weight;

		public DaltaNia.Data.Bill Bill
		{
			get { return _bill; }
			set { _bill = value; }
		}

		public string RealWeight {
			get { return _realWeight; }
			set { _realWeight = value; }
		}

		public string RealNumberOfSeats {
			get { return _realNumberOfSeats; }
			set { _realNumberOfSeats = value; }
		}

		public int ID {
			get { return _id; }
			set { _id = value; }
		}

		public string IDPub {
			get { return _idPub; }
			set { _idPub = value; }
		}

		public string IsHighPriorityStr {
			get { return _isHighPriority; }
			set { _isHighPriority = value; }
		}

		public string ContactName {
			get { return _contactName; }
			set { _contactName = value; }
		}

		public string PlaceToNameShort {
			get { return _placeToNameShort; }
			set { _placeToNameShort = value; }
		}

		public string CargoTypeName {
			get { return _cargoTypeName; }
			set { _cargoTypeName = value; }
		}

		public string NumberOfSeats
		{
			get { return _numberOfSeats; }
			set { _numberOfSeats = value; }
		}

		public string Weight
		{
			get { return _weight; }
			set { _weight = value; }
		}

		public BillAcceptToStore(DaltaNia.Data.Bill bObj) 
		{
			Bill = bObj;
			ID = bObj.ID;
			IDPub = bObj.IDPub;
			IsHighPriorityStr = bObj.IsHighPriorityStr;
			ContactName = bObj.ContactName;
			PlaceToNameShort = bObj.PlaceToNameShort;
			CargoTypeName = bObj.CargoTypeName;
			// Missing seats or weight become "0". A weight of 1.5 turns into "1,5" under a culture
			// with a comma decimal separator, which the accept button reads back by swapping the
			// comma for a dot.
			NumberOfSeats = (bObj.NumberOfSeats ?? 0).ToString();
			Weight = (bObj.Weight ?? 0).ToString();

			// Real values start as the text of the bill's own weight and seats, so an untouched
			// row is accepted with those values.
			RealWeight = Weight;
			RealNumberOfSeats = NumberOfSeats;
		}


	}

}

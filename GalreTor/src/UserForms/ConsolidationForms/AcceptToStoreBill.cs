/*
 * Turns a Bill into a flat, string-valued row for an accept-to-store form, copying its display
 * fields and building the destination choices that row can be given. Each row gets its own list:
 * two fixed choices, then one per trace that TraceModel returns for the hidden-traces scope. The
 * first fixed choice becomes the default. The selected choice is left unset for the caller or a
 * binding to fill. AcceptToStoreBillComboVariant pairs a machine tag with the label shown to the
 * user.
 */
using System.Collections.Generic;
using System.Linq;
using DaltaNia.Model;
using DaltaNia.Data;
using System.Windows;
using System.Windows.Controls;

namespace GalreTor.UserForms.ConsolidationForms
{
    public class AcceptToStoreBill
    {
        private int _id;
        private string _idpub;
        private string _high_priority_txt;
        private string _contact_name;
        private string _to_name;
        private string _cargo_name;
        private string _seats;
        private string _weight;
        private string _comment;
        private List<AcceptToStoreBillComboVariant> transit_variants;
        private AcceptToStoreBillComboVariant selected_transit_variant;
        private AcceptToStoreBillComboVariant default_transit_variant;

        public int ID { get { return _id; } set { _id = value; } }
        public string IDPub { get { return _idpub; } set { _idpub = value; } }
        public string IsHighPriorityStr { get { return _high_priority_txt; } set { _high_priority_txt = value; } }
        public string ContactName { get { return _contact_name; } set { _contact_name = value; } }
        public string PlaceToNameShort { get { return _to_name; } set { _to_name = value; } }
        public string CargoTypeName { get { return _cargo_name; } set { _cargo_name = value; } }
        public string NumberOfSeats { get { return _seats; } set { _seats = value; } }
        public string Weight { get { return _weight; } set { _weight = value; } }
        public string Comment { get { return _comment; } set { _comment = value; } }
        public List<AcceptToStoreBillComboVariant> TransitVariants { get { return transit_variants; } set { transit_variants = value; } }
        public AcceptToStoreBillComboVariant SelectedTransitVariant { get { return selected_transit_variant; } set { selected_transit_variant = value; } }
        public AcceptToStoreBillComboVariant DefaultTransitVariant { get { return default_transit_variant; } set { default_transit_variant = value; } }

        public AcceptToStoreBill(Bill bObj)
        {
            this.ID = bObj.ID;
            this.IDPub = bObj.IDPub;
            this.IsHighPriorityStr = bObj.IsHighPriorityStr;
            this.ContactName = bObj.ContactName;
            this.PlaceToNameShort = bObj.PlaceToNameShort;
            this.CargoTypeName = bObj.CargoTypeName;
            // A missing seat count or weight becomes 0, so a bill with no seat count shows "0"
            // rather than an empty cell.
            this.NumberOfSeats = (bObj.NumberOfSeats ?? 0).ToString();
            this.Weight = (bObj.Weight ?? 0).ToString();
            // The comment always starts empty and is not taken from the bill.
            this.Comment = string.Empty;
            
            this.TransitVariants = new List<AcceptToStoreBillComboVariant>();
            this.TransitVariants.Add(new AcceptToStoreBillComboVariant("transitcomplete", "Груз прибыл в место назначения"));
            this.TransitVariants.Add(new AcceptToStoreBillComboVariant("received", "Транзитный склад"));
            // Trace entries are added after the two fixed entries, in the order returned, and
            // tagged "trace_" plus the trace ID; a trace with ID 7 gets the tag "trace_7".
            foreach (Trace transit in TraceModel.GetByScope(TraceScope.HIDDEN_TRACES, true))
            {
                this.TransitVariants.Add(new AcceptToStoreBillComboVariant("trace_" + transit.ID, "Трэйс: " + transit.Name));
            }

            // First cannot fail here, because the two fixed entries are always added above, so the
            // default is always the "transitcomplete" entry.
            this.DefaultTransitVariant = this.TransitVariants.First<AcceptToStoreBillComboVariant>();
        }
    }

    public class AcceptToStoreBillComboVariant
    {
        private string _name;
        private string _tag;

        public string Name { get { return _name; } set { _name = value; } }
        public string Tag { get { return _tag; } set { _tag = value; } }
        /// <summary>
        /// Returning Name means a ComboBox with no display path shows the label text, not the type
        /// name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The tag comes first in this constructor, the reverse of the property order.
        /// </summary>
        public AcceptToStoreBillComboVariant(string tag, string name)
        {
            this.Tag = tag;
            this.Name = name;
        }
    }
}

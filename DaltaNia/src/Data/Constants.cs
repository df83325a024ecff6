/*
 * A settings entry: an articul naming the setting, its value kept as a string, and a scope with an
 * optional object ID. ArticulDisplay turns the articul into display text through ConstantsManager
 * on each read.
 */
using DaltaNia.Manager;
using DaltaNia.Model;
namespace DaltaNia.Data
{
    /// <summary>
    /// Настройки
    /// </summary>
    public class Constants
    {
        public ConstantsScope Scope;

        /// <summary>
        /// Nullable; null means no object is given for this setting within its scope.
        /// </summary>
        public int? ObjectID;

        public int ID { get; set; }

        public ConstantsArticul Articul { get; set; }

        public string ArticulDisplay
        {
            get
            {
                return ConstantsManager.GetArticulStrDisplay(this.Articul);
            }
        }

        /// <summary>
        /// Kept as raw text; any conversion to a number or flag is left to the code that reads it.
        /// </summary>
        public string Value { get; set; }

        public Constants(int id, ConstantsArticul articul, string value, ConstantsScope scope, int? objectID)
        {
            this.ID = id;
            this.Articul = articul;
            this.Value = value;
            this.Scope = scope;
            this.ObjectID = objectID;
        }
    }
}

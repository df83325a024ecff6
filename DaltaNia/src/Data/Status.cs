/*
 * Describes a status with a name, an articul, a colour, active and trace flags, and a StatusScope.
 * ToString returns Name, so a Status shows by name in lists and string joins. ScopeDisplay gets
 * the scope text from StatusManager.
 */
using System.Drawing;


namespace DaltaNia.Data
{
    public class Status
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Articul { get; set; }
        public bool IsActive { get; set; }
        public string IsActiveStr
        {
            get
            {
                // Maps the active flag to a Russian "yes" or "no"; IsTraceStr does the same for
                // the trace flag.
                if (IsActive)
                {
                    return "Да";
                }
                return "Нет";
            }
        }

        public bool IsTrace { get; set; }
        public string IsTraceStr
        {
            get
            {
                if (IsTrace)
                {
                    return "Да";
                }
                return "Нет";
            }
        }
        public Color Color { get; set; }
        public StatusScope Scope { get; set; }
        public override string ToString()
        {
            // Returns Name as is, so a status with a null name gives null here.
            return Name;
        }

        public string ScopeDisplay
        {
            get
            {
                // Delegates to StatusManager on every read; nothing is stored in the object.
                return Manager.StatusManager.GetStatusDisplayStr(this.Scope);
            }
        }
        public Status(int id, string name, string articul, bool isActive, Color color, bool isTrace, StatusScope scope)
        {
            this.ID = id;
            this.Name = name;
            this.Articul = articul;
            this.IsActive = isActive;
            this.Color = color;
            this.IsTrace = isTrace;
            this.Scope = scope; ;
        }
    }

}

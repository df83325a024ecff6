/*
 * Describes a trace by scope, name, description, an active flag and the number of objects it
 * traces, all filled in by the constructor. ScopeDisplay asks TraceManager for text on each read,
 * and IsActiveStr gives "Да" or "Нет". CanDelete depends only on the stored CountTracedObjects, so
 * it is only as current as that count.
 */
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    public class Trace
    {
        private int _id;
        private TraceScope _scope;
        private string _name;
        private string _description;
        private bool _isActive;
        private int _countTracedObjects;

        public int ID { get { return _id; } set { _id = value; } }
        public TraceScope Scope { get { return _scope; } set { _scope = value; } }
        public string ScopeDisplay
        {
            get
            {
                return TraceManager.GetScopeStringDisplay(Scope);
            }
        }
        public string Name { get { return _name; } set { _name = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        public bool IsActive { get { return _isActive; } set { _isActive = value; } }

        public string IsActiveStr
        {
            get
            {
                if (IsActive)
                {
                    return "Да";
                }
                else
                {
                    return "Нет";
                }
            }
        }

        public int CountTracedObjects { get { return _countTracedObjects; } set { _countTracedObjects = value; } }
        public bool CanDelete
        {
            get
            {
                // Any positive count blocks deletion, while zero or a negative count allows it: a
                // count of 3 gives false and 0 gives true.
                if (CountTracedObjects > 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public Trace(int id, TraceScope scope, string name, string description, bool isActive, int countTracedObjects)
        {
            this.ID = id;
            this.Scope = scope;
            this.Name = name;
            this.Description = description;
            this.IsActive = isActive;
            this.CountTracedObjects = countTracedObjects;
        }
    }
}

/*
 * Pairs a role ID with a RoleArticul value. ArticulDisplay asks RoleManager for its display text
 * on every read, so nothing is cached.
 */
using DaltaNia.Manager;

namespace DaltaNia.Data
{
    public class Role 
    {
        private int _id;
        private RoleArticul _articul;

        public int ID { get { return _id; } set { _id = value; } }
        public RoleArticul Articul { get { return _articul; } set { _articul = value; } }

        public string ArticulDisplay
        {
            get
            {
                return RoleManager.GetRoleArticulStringDisplay(Articul);
            }
        }

        public Role(int id, RoleArticul articul)
        {
            this.ID = id;
            this.Articul = articul;
        }

    }
}

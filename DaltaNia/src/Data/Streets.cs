/*
 * Holds one street's ID, name, Socr text, KLADRCode string and SSFID Guid in public fields.
 * FullName puts Socr, a space, then Name, so Socr "ul" and Name "Main" give "ul Main".
 */
using System;

namespace DaltaNia.Data
{
    public class Streets
    {
        public int ID;
        public string Name;
        public string Socr;
        public string KLADRCode;
        public Guid SSFID;

        public string FullName
        {
            get
            {
                return Socr + " " + Name;
            }
        }

        public Streets(int id, string name, string socr, string kladrCode, Guid ssfid)
        {
            this.ID = id;
            this.Name = name;
            this.Socr = socr;
            this.KLADRCode = kladrCode;
            this.SSFID = ssfid;
        }
    }
}

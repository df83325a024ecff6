/*
 * Turns SqlDataReader rows into CargoType objects for the lookup methods in the other part of this
 * class. Each field is read by column name through SqlFunctions.ReaderGet.
 */
using System;
using System.Data.SqlClient;
using DaltaNia.Data;
using DaltaNia.Utils;
using System.Collections.Generic;

namespace DaltaNia.Manager
{
    public partial class CargoTypeManager
    {
        /// <summary>
        /// Reads only the current row and never advances the reader, so the caller must already
        /// have called Read and received true.
        /// </summary>
        public static CargoType GetFromReader(SqlDataReader reader)
        {
            int id; SqlFunctions.ReaderGet(reader, "ID", out id);
            string name; SqlFunctions.ReaderGet(reader, "Name", out name);
            bool haveWeight; SqlFunctions.ReaderGet(reader, "HaveWeight", out haveWeight);
            int position; SqlFunctions.ReaderGet(reader, "Position", out position);
            DateTime? deleteDate; SqlFunctions.ReaderGet(reader, "DeleteDate", out deleteDate);
            bool isDefault; SqlFunctions.ReaderGet(reader, "IsDefault", out isDefault);
            return new CargoType(id, name, haveWeight, position, deleteDate, isDefault);
        }
        /// <summary>
        /// Calls Read itself, starting from wherever the reader currently is, so rows the caller
        /// has already read are skipped. An empty result gives an empty list.
        /// </summary>
        public static List<CargoType> GetCollectionFromReader(SqlDataReader reader)
        {
            List<CargoType> rc = new List<CargoType>();
            while (reader.Read())
            {
                rc.Add(GetFromReader(reader));
            }
            return rc;
        }
    }
}

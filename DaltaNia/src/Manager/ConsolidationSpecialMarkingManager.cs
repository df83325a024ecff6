/*
 * Maps special-marking records between the database and the SpecialMarkingTypes enum. Each query
 * method opens its own connection and runs a named stored procedure. It turns the rows into
 * ConsolidationSpecialMarking objects through GetCollectionFromReader or GetFromReader, which
 * classify each row by passing its Articul column to GetFromArticul. GetArticul is the reverse
 * mapping and supplies the @Articul parameter of GetByArticul, so the two switches must list the
 * same five markings for a lookup by type to reach its row. Nothing is cached, and every call is a
 * fresh round trip to the server.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

using DaltaNia.Data;
using DaltaNia.Utils;

namespace DaltaNia.Manager
{
    public class ConsolidationSpecialMarkingManager
    {
        /// <summary>
        /// Matches without regard to case by upper-casing the input first, so "fragileGoods" and
        /// "FRAGILEGOODS" both give FragileGoods. Any text outside the five listed values,
        /// including an empty string, gives Unknown. A null argument throws on the ToUpper call
        /// before any matching happens.
        /// </summary>
        public static SpecialMarkingTypes GetFromArticul(string articul)
        {
            SpecialMarkingTypes result = SpecialMarkingTypes.Unknown;

            switch (articul.ToUpper())
            {
                case ("FRAGILEGOODS"):
                    result = SpecialMarkingTypes.FragileGoods;
                    break;
                case ("HERMETICALLYSEALEDPACKING"):
                    result = SpecialMarkingTypes.HermeticallySealedPacking;
                    break;
                case ("PERISHABLE"):
                    result = SpecialMarkingTypes.Perishable;
                    break;
                case ("PROTECTFROMMOISTURE"):
                    result = SpecialMarkingTypes.ProtectFromMoisture;
                    break;
                case ("PROTECTFROMLIGHT"):
                    result = SpecialMarkingTypes.ProtectFromLight;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the mixed-case spelling for each of the five markings and string.Empty for
        /// Unknown or any other value. Upper-casing a returned text reproduces the case label that
        /// GetFromArticul tests, so GetArticul(FragileGoods) gives "FragileGoods", which maps back
        /// to FragileGoods.
        /// </summary>
        public static string GetArticul(SpecialMarkingTypes type)
        {
            string result = string.Empty;

            switch (type)
            {
                case (SpecialMarkingTypes.FragileGoods):
                    result = "FragileGoods";
                    break;
                case (SpecialMarkingTypes.HermeticallySealedPacking):
                    result = "HermeticallySealedPacking";
                    break;
                case (SpecialMarkingTypes.Perishable):
                    result = "Perishable";
                    break;
                case (SpecialMarkingTypes.ProtectFromMoisture):
                    result = "ProtectFromMoisture";
                    break;
                case (SpecialMarkingTypes.ProtectFromLight):
                    result = "ProtectFromLight";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads only the current row, so the caller must already have positioned the reader with
        /// Read, and the ID, Name and Articul columns must be present. The type is not stored in a
        /// column of its own but is derived from Articul, and an unrecognised code yields a marking
        /// of type Unknown rather than an error.
        /// </summary>
        public static ConsolidationSpecialMarking GetFromReader(SqlDataReader reader)
        {
            int id;
            string name, articul;
            SpecialMarkingTypes type;

            SqlFunctions.ReaderGet(reader, "ID", out id);
            SqlFunctions.ReaderGet(reader, "Name", out name);
            SqlFunctions.ReaderGet(reader, "Articul", out articul);

            type = GetFromArticul(articul);

            ConsolidationSpecialMarking tmp = new ConsolidationSpecialMarking(id, name, type);

            return tmp;
        }

        /// <summary>
        /// Advances the reader from its current position to the end and builds one marking per
        /// remaining row. An empty result set gives an empty list, not null. The reader is left
        /// exhausted but open, so closing it is the caller's job.
        /// </summary>
        public static List<ConsolidationSpecialMarking> GetCollectionFromReader(SqlDataReader reader)
        {
            List<ConsolidationSpecialMarking> tmp_list = new List<ConsolidationSpecialMarking>();

            while (reader.Read())
            {
                tmp_list.Add(GetFromReader(reader));
            }

            return tmp_list;
        }

        /// <summary>
        /// Returns the markings linked to one consolidation through
        /// ConsolidationSpecialMarkingGetByConsolidationID, and an empty list when none match.
        /// </summary>
        public static List<ConsolidationSpecialMarking> GetByConsolidationID(int consolidationId)
        {
            List<ConsolidationSpecialMarking> result = new List<ConsolidationSpecialMarking>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("ConsolidationSpecialMarkingGetByConsolidationID", conn))
                {
                    // The connection is opened before the try, so a failure to open propagates
                    // with its own exception type instead of passing through the catch below.
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(comm, "@ConsolidationID", consolidationId);

                        SqlDataReader reader = comm.ExecuteReader();

                        result = GetCollectionFromReader(reader);

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        // Any failure while running the procedure or reading rows is rethrown as a
                        // plain Exception that carries only the original message, so callers
                        // cannot catch a SqlException from here. Every method below follows the
                        // same pattern.
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns at most one marking. Only the first row is read even if the procedure returns
        /// several, and null comes back when there is no row.
        /// </summary>
        public static ConsolidationSpecialMarking GetByID(
            int id)
        {
            ConsolidationSpecialMarking result = null;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("ConsolidationSpecialMarkingGetByID", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(comm, "@ID", id);

                        SqlDataReader reader = comm.ExecuteReader();

                        if (reader.HasRows)
                        {
                            reader.Read();

                            result = GetFromReader(reader);
                        }

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return result;
        }

        public static ConsolidationSpecialMarking GetByArticul(
            SpecialMarkingTypes type)
        {
            string articul = GetArticul(type);
            ConsolidationSpecialMarking result = null;

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("ConsolidationSpecialMarkingGetByArticul", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        SqlFunctions.SetParam(comm, "@Articul", articul);

                        SqlDataReader reader = comm.ExecuteReader();

                        if (reader.HasRows)
                        {
                            reader.Read();

                            result = GetFromReader(reader);
                        }

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads every marking through ConsolidationSpecialMarkingGetAll, which takes no
        /// parameters. The list is empty, not null, when no rows come back.
        /// </summary>
        public static List<ConsolidationSpecialMarking> GetAll()
        {
            List<ConsolidationSpecialMarking> result = new List<ConsolidationSpecialMarking>();

            using (SqlConnection conn = new SqlConnection(SqlFunctions.GetConnString()))
            {
                using (SqlCommand comm = new SqlCommand("ConsolidationSpecialMarkingGetAll", conn))
                {
                    conn.Open();

                    try
                    {
                        comm.CommandType = CommandType.StoredProcedure;

                        SqlDataReader reader = comm.ExecuteReader();

                        result = GetCollectionFromReader(reader);

                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return result;
        }
    }
}

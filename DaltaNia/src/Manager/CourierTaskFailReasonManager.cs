using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PostSharp.Aspects;

using DaltaNia.Utils;
using DaltaNia.Data;
using DaltaNia.Model;

namespace DaltaNia.Manager
{
    /// <summary>
    /// Менеджер объекта Причина неполадки курьерской доставки
    /// </summary>
	class CourierTaskFailReasonManager
	{

        /// <summary>
        /// Получение объекта из строки выборки данных из БД
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
        protected static CourierTaskFailReason GetFromReader(SqlDataReader reader)
		{
			// Columns are read by name, so every procedure feeding this reader must return ID,
			// Name, Description, IsDelivery and IsTrace. Unlike the courier reader, Description is
			// kept as null when the column is NULL.
			int id; SqlFunctions.ReaderGet(reader, "ID", out id);
			string name; SqlFunctions.ReaderGet(reader, "Name", out name);
			string description; SqlFunctions.ReaderGet(reader, "Description", out description);
            // A reason carries two independent flags, so it can apply to delivery, to escort, to
            // both or to neither.
            bool isDelivery; SqlFunctions.ReaderGet(reader, "IsDelivery", out isDelivery);
			bool isTrace; SqlFunctions.ReaderGet(reader, "IsTrace", out isTrace);
            return new CourierTaskFailReason(id, name, description, isDelivery, isTrace);
		}
        /// <summary>
        /// Получение коллекции из строк выборки данных из БД
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
        protected static List<CourierTaskFailReason> GetCollectionFromReader(SqlDataReader reader)
		{
            // An empty result gives an empty list, not null.
            List<CourierTaskFailReason> rval = new List<CourierTaskFailReason>();
			while (reader.Read())
				rval.Add(GetFromReader(reader));
			return rval;
		}

        /// <summary>
        /// Добавление причины неполадки
        /// </summary>
        /// <param name="name">Причина</param>
        /// <param name="description">Описание причины</param>
        /// <param name="isDelivery">Причина неполадки поставки?</param>
        /// <param name="isTrace">Причина неполадки сопровождения?</param>
        /// <param name="userId">ID куратора, добавившего запись</param>
		[Logger]
        public static void Add(string name, string description, bool isDelivery, bool isTrace, int userId)
		{
			// userId is accepted but not sent. Description is passed as given, with no
			// blank-to-NULL rule as in couriers.
			using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
			{
                using (SqlCommand cmd = new SqlCommand("CourierTaskFailReasonAdd", c))
				{
					c.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						SqlFunctions.SetParam(cmd, "@Name", name);
						SqlFunctions.SetParam(cmd, "@Description", description);
                        SqlFunctions.SetParam(cmd, "@IsDelivery", isDelivery);
						SqlFunctions.SetParam(cmd, "@IsTrace", isTrace);
						int rows = cmd.ExecuteNonQuery();
					}
					catch (Exception e)
					{
						// Rethrowing keeps only the message and drops the SqlException details and
						// stack trace.
						throw new Exception(e.Message);
					}
					finally
					{
						c.Close();
					}
				}
			}
		}
        /// <summary>
        /// Удаление причины неполадки курьерской доставки
        /// </summary>
        /// <param name="id">ID удаляемой причины</param>
        /// <param name="userId">ID куратора, удалившего запись</param>
		[Logger]
        public static void Del(int id, int userId)
		{
			// Whether the row is removed or marked deleted is up to the procedure; the affected
			// row count is not checked, so an unknown id gives no error.
			using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
			{
				using (SqlCommand cmd = new SqlCommand("CourierTaskFailReasonDel", c))
				{
					c.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						SqlFunctions.SetParam(cmd, "@ID", id);
						int rows = cmd.ExecuteNonQuery();
					}
					catch (Exception e)
					{
						throw new Exception(e.Message);
					}
					finally
					{
						c.Close();
					}
				}
			}
		}
        /// <summary>
        /// Обновление причины неполадки курьерской доставки
        /// </summary>
        /// <param name="id">ID обновляемой причины</param>
        /// <param name="name">Причина</param>
        /// <param name="description">Описание причины</param>
        /// <param name="isDelivery">Причина неполадки поставки?</param>
        /// <param name="isTrace">Причина неполадки сопровождения?</param>
        /// <param name="userId">ID куратора, обновившего запись</param>
		[Logger]
        public static void Upd(int id, string name, string description, bool isDelivery, bool isTrace, int userId)
		{
			// userId is accepted but not sent; a missing id is not reported because the row count
			// is ignored.
			using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
			{
                using (SqlCommand cmd = new SqlCommand("CourierTaskFailReasonUpd", c))
				{
					c.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@ID", id);
						SqlFunctions.SetParam(cmd, "@Name", name);
						SqlFunctions.SetParam(cmd, "@Description", description);
                        SqlFunctions.SetParam(cmd, "@IsDelivery", isDelivery);
						SqlFunctions.SetParam(cmd, "@IsTrace", isTrace);
						int rows = cmd.ExecuteNonQuery();
					}
					catch (Exception e)
					{
						throw new Exception(e.Message);
					}
					finally
					{
						c.Close();
					}
				}
			}
		}

        /// <summary>
        /// Получить причину неполадки курьерской доставки по ID
        /// </summary>
        /// <param name="id">ID причины неполадки</param>
		/// <returns></returns>
        public static CourierTaskFailReason GetByID(int id)
		{
            // Returns null when no reason has this id; only the first row is read.
            CourierTaskFailReason rval = null;
			using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
			{
                using (SqlCommand cmd = new SqlCommand("CourierTaskFailReasonGetByID", c))
				{ 
					c.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
						SqlFunctions.SetParam(cmd, "@ID", id);
						SqlDataReader reader = cmd.ExecuteReader();
						if (reader.HasRows)
							if (reader.Read())
								rval = GetFromReader(reader);
						reader.Close();
					}
					catch (Exception e)
					{
						throw new Exception(e.Message);
					}
					finally
					{
						c.Close();
					}
				}
			}
			return rval;
		}

        /// <summary>
        /// Получить все причины неполадок курьерской доставки
        /// </summary>
        /// <param name="isDelivery">Причина неполадки поставки?</param>
		/// <returns></returns>
        public static List<CourierTaskFailReason> GetAll(bool isDelivery)
		{
            // Despite the name, only the delivery flag is sent, so the filter on escort reasons,
            // if any, depends on the procedure.
            List<CourierTaskFailReason> rval = new List<CourierTaskFailReason>();
			using (SqlConnection c = new SqlConnection(SqlFunctions.GetConnString()))
			{
                using (SqlCommand cmd = new SqlCommand("CourierTaskFailReasonGetAll", c))
				{ 
					c.Open();
					try
					{
						cmd.CommandType = CommandType.StoredProcedure;
                        SqlFunctions.SetParam(cmd, "@IsDelivery", isDelivery);
						SqlDataReader reader = cmd.ExecuteReader();
						rval = GetCollectionFromReader(reader);
						reader.Close();
					}
					catch (Exception e)
					{
						throw new Exception(e.Message);
					}
					finally
					{
						c.Close();
					}
				}
			}
			return rval;
		}

	}
}

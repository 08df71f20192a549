/*
 * Wraps ADO.NET calls against SQL Server. Each method builds a SqlCommand, opens a connection, and
 * returns a row count, a DataTable loaded from a reader, or a DataSet filled from a stored
 * procedure. Every overload taking a connection string treats null or empty as
 * GlobalConfig.ConnStr. Methods that receive a SqlConnection take ownership of it and dispose it
 * before returning, so callers must not reuse it. The two paging helpers only build SQL text and
 * run nothing themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace OKPlatform
{
    public class DBHelper
    {
        public static SqlConnection CreateConnection(string connString) {
            return new SqlConnection(string.IsNullOrEmpty(connString) ? GlobalConfig.ConnStr : connString);
        }

        public static int ExecuteNonQuery(string connString, String SQLQuery)
        {
            // Hands a new connection to the SqlConnection overload, which disposes it when done.
            return DBHelper.ExecuteNonQuery(new SqlConnection(string.IsNullOrEmpty(connString) ? GlobalConfig.ConnStr : connString), SQLQuery);
        }

        public static int ExecuteNonQuery(string connString, String SQLQuery, SqlParameter[] paras)
        {
            using (SqlConnection con = DBHelper.CreateConnection(connString))
            {
                con.Open();
                SqlCommand command = GetSqlCommand(SQLQuery);
                command.Connection = con;
                command.Parameters.AddRange(paras);
                return command.ExecuteNonQuery();
            }
        }

        public static int ExecuteNonQuery(SqlConnection con, String SQLQuery)
        {
            // The using block disposes the caller's connection, so it cannot be used again after
            // this call. An already open connection is reused instead of being reopened.
            using (con)
            {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                SqlCommand command = GetSqlCommand(SQLQuery);
                command.Connection = con;
                return command.ExecuteNonQuery();
            }
        }

        public static DataTable GetDataTable(string connString, String SQLQuery)
        {
            return DBHelper.FillDataTable(DBHelper.CreateConnection(string.IsNullOrEmpty(connString) ? GlobalConfig.ConnStr : connString), SQLQuery);
        }

        public static DataTable GetDataTable(string connString, String SQLQuery, SqlParameter[] paras)
        {
            using (SqlConnection con = DBHelper.CreateConnection(connString))
            {
                SqlCommand command = GetSqlCommand(SQLQuery);
                command.Connection = con;
                command.Parameters.AddRange(paras);
                con.Open();
                DataSet ds = new DataSet();
                // The table sits in a DataSet with constraints switched off. This keeps Load from
                // throwing when rows break the keys or null rules it infers from the reader, such
                // as repeated key values from a join.
                ds.EnforceConstraints = false;
                DataTable tb = new DataTable("_tb");
                ds.Tables.Add(tb);
                using (SqlDataReader dr = command.ExecuteReader())
                {
                    // The table is fully loaded before the reader and connection close, so the
                    // returned DataTable stays usable afterwards.
                    tb.Load(dr);
                }

                return tb;
            }
        }

        public static DataTable FillDataTable(SqlConnection con, String SQLQuery)
        {
            using (con)
            {
                SqlCommand command = GetSqlCommand(SQLQuery);
                command.Connection = con;
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                SqlDataReader dr = command.ExecuteReader();
                DataSet ds = new DataSet();
                ds.EnforceConstraints = false;
                DataTable tb = new DataTable("_tb");
                ds.Tables.Add(tb);
                tb.Load(dr);
                dr.Close();

                return tb;
            }

        }



        /// <summary>
        /// The command has no connection yet; every caller assigns one before executing.
        /// </summary>
        public static SqlCommand GetSqlCommand(String SQLQuery)
        {
            SqlCommand com = new SqlCommand();
            com.CommandText = SQLQuery;
            return com;
        }



        //获取分页数据
        //http://www.w3school.com.cn/sqlserver/sqlserver_top.asp
        //http://www.codeproject.com/Articles/491468/Page-Number-Navigation
        public static string getPageCountStr(
            string tbName,
            string strId, // 表主键  id
            string strSort,//获取哪个字段排序   order
            int pageSize,
            int pageIndex,   //拿到第几页数据
            string strWhere)  //查询条件
        {
            //查询
            //pageIndex * pageSize 要排除的记录数
            // * 要查询的字段     

            string strCon =
 "select top " + pageSize + " * from " + tbName +
 " " + strWhere + (string.IsNullOrEmpty(strWhere) ? " where " : " and ") + strSort + ">=" +
 "(select max(" + strSort + ") from" +
 "(select top((" + pageIndex + " - 1) * " + pageSize + " + 1) " + strSort + " from " + tbName + " " + strWhere + " order by  " + strSort + " asc) " +
 "temp_max_ids" +
 ") order by " + strSort + "";

            // The query finds the first sort value of the page: the largest of the first
            // (pageIndex - 1) * pageSize + 1 values in ascending order. It then takes pageSize
            // rows from there. Example: pageSize 10 and pageIndex 3 give top 21 inner values, the
            // 21st becomes the lower bound, and rows 21 to 30 come back. This relies on strSort
            // being unique and needs pageIndex of at least 1. A non-empty strWhere must start with
            // "where", since " and " is appended to it.
            return strCon;

        }


        /// <summary>
        /// Builds the same paging query as getPageCountStr and adds comment_num. That column is a
        /// correlated count of okmall-sys order comment rows (okmallsys_order_comment) whose
        /// goods_id matches each row's id in tbName.
        /// </summary>
        public static string getgoodsPageCountStr(
    string tbName,
    string strId, // 表主键  id
    string strSort,//获取哪个字段排序   order
    int pageSize,
    int pageIndex,   //拿到第几页数据
    string strWhere)  //查询条件
        {
            //查询
            //pageIndex * pageSize 要排除的记录数
            // * 要查询的字段     

            string strCon =
 "select top " + pageSize +" *,  (select count(*) from okmallsys_order_comment where goods_id="+tbName+ ".id) as comment_num "+
 " from " + tbName +
 " " + strWhere + (string.IsNullOrEmpty(strWhere) ? " where " : " and ") + strSort + ">=" +
 "(select max(" + strSort + ") from" +
 "(select top((" + pageIndex + " - 1) * " + pageSize + " + 1) " + strSort + " from " + tbName + " " + strWhere + " order by  " + strSort + " asc) " +
 "temp_max_ids" +
 ") order by " + strSort + "";

            return strCon;

        }
        /// <summary>
        /// 调用存储过程查询
        /// </summary>
        /// <param name="dataSetName">返回数据集的名字</param>
        /// <param name="spName">存储过程名</param>
        /// <param name="paras">要传递的参数</param>
        /// <returns>返回DataSet</returns>
        public static DataSet ExecuteSP(string connString, string dataSetName, string spName, SqlParameter[] paras)
        {
            DataSet ds = new DataSet();
            SqlConnection sqlConnection = DBHelper.CreateConnection(string.IsNullOrEmpty(connString) ? GlobalConfig.ConnStr : connString);

            if (!String.IsNullOrEmpty(dataSetName))
            {
                ds.DataSetName = dataSetName;
            }

            SqlCommand cmd = new SqlCommand(spName, sqlConnection);
            try
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // A null paras throws NullReferenceException in this loop.
                foreach (SqlParameter sqlParameter in paras)
                {
                    cmd.Parameters.Add(sqlParameter);
                }

                // SqlDataAdapter.Fill opens the still-closed connection itself and closes it when
                // done, which is why no Open call appears here.
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                if (!String.IsNullOrEmpty(dataSetName))
                {
                    // With dataSetName set, the first result table takes that name; otherwise it
                    // gets the default name Table. Either way it is Tables[0].
                    adapter.Fill(ds, dataSetName);                  
                }
                else
                {
                    adapter.Fill(ds);
                 
                }
            } catch (Exception ex)
            {
                throw;
            }
            finally
            {
                cmd.Connection.Close();

            }
            return ds;
        }


        /// <summary>
        /// 调用存储过程增删改
        /// </summary>
        /// <param name="connString">数据库连接</param>
        /// <param name="spName">存储过程名</param>
        /// <param name="paras">要传递的参数</param>
        /// <returns>返回受影响的行数</returns>
        public static int ExecuteSPNoQuery(string connString, string spName, SqlParameter[] paras)
        {
                SqlCommand cmd = new SqlCommand(spName, new SqlConnection (string.IsNullOrEmpty(connString) ? GlobalConfig.ConnStr : connString));
                int count = 0;
                try
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    foreach (SqlParameter sqlParameter in paras)
                    {
                        // ADO.NET treats a parameter whose Value is null as not supplied, so nulls
                        // are swapped for DBNull.Value to send SQL NULL instead.
                        if (sqlParameter.Value == null)
                        {
                            sqlParameter.Value = DBNull.Value;
                        }
                        cmd.Parameters.Add(sqlParameter);
                    }
                    cmd.Connection.Open();
                    count = cmd.ExecuteNonQuery();
                    // Clearing detaches the parameters from this command so the same SqlParameter
                    // objects can be added to another command later.
                    cmd.Parameters.Clear();
                }
                catch (Exception ex)
                {
                    // The message goes to trace listeners before the exception is rethrown with
                    // its original stack.
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                    throw;
                }
                finally
                {
                    cmd.Connection.Close();

                }

                return count;

        }
    }
}

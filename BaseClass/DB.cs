/*
 * Thin ADO.NET wrapper. CreateDB picks a provider factory by the settings' provider name, and each
 * query builds its own connection and command, fills a DataTable and disposes both. Failures do
 * not throw: they return false with the cause in the public Exception field, and the Query
 * overloads build on that.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace BaseClass.Data
{
    /// <summary>
    /// 資料庫存取：每個SQL執行時才開啟連線，執行後關閉；參數依序對應SQL中的?
    /// </summary>
    public class DB
    {
        DbProviderFactory m_Factory;
        string m_ConnectionString;

        /// <summary>
        /// 最後一次執行失敗的原因
        /// </summary>
        public Exception Exception;

        public static DB CreateDB(ConnectionStringSettings settings)
        {
            DB db = new DB();
            db.m_Factory = DbProviderFactories.GetFactory(settings.ProviderName);
            db.m_ConnectionString = settings.ConnectionString;
            return db;
        }

        /// <summary>
        /// 查詢資料，失敗時傳回false並記錄Exception
        /// </summary>
        public bool GetDataTable(ref DataTable dt, string sSQL, object[] parameters)
        {
            // Cleared first so a caller never reads the previous call's failure after a success.
            Exception = null;
            try
            {
                using (DbConnection conn = m_Factory.CreateConnection())
                using (DbCommand cmd = conn.CreateCommand())
                {
                    conn.ConnectionString = m_ConnectionString;
                    cmd.CommandText = sSQL;
                    // Parameters are unnamed and added in order, matching the ? marks by position;
                    // a null list means no parameters and a null value binds as DBNull.
                    foreach (object o in parameters ?? new object[0])
                    {
                        DbParameter p = cmd.CreateParameter();
                        p.Value = o ?? DBNull.Value;
                        cmd.Parameters.Add(p);
                    }
                    DbDataAdapter da = m_Factory.CreateDataAdapter();
                    da.SelectCommand = cmd;
                    // Fill opens the closed connection and closes it again, and it adds rows to
                    // the table it is given, so a table passed in with rows keeps them.
                    da.Fill(dt);
                }
                return true;
            }
            catch (Exception e)
            {
                Exception = e;
                return false;
            }
        }

        /// <summary>
        /// 查詢資料，沒有資料或失敗時傳回false
        /// </summary>
        public bool Query(ref DataTable dt, string sSQL, object[] parameters)
        {
            // False covers both failure and no rows; Exception tells them apart, with null meaning
            // the query ran but found nothing.
            return GetDataTable(ref dt, sSQL, parameters) && dt.Rows.Count > 0;
        }

        /// <summary>
        /// 查詢第一筆資料，沒有資料或失敗時傳回false
        /// </summary>
        public bool Query(ref DataRow dr, string sSQL, object[] parameters)
        {
            DataTable dt = new DataTable();
            if (!Query(ref dt, sSQL, parameters))
                return false;
            dr = dt.Rows[0];
            return true;
        }

        /// <summary>
        /// 在DataTable中加入一筆空白資料
        /// </summary>
        public static void CreatEmptyRow(ref DataRow dr, DataTable dt)
        {
            // dr must come from dt.NewRow(); a row of another table makes Add throw.
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// 沒有任何呼叫端開啟交易，每個SQL各自提交，因此沒有可回復的內容
        /// </summary>
        public void RollbackTrans()
        {
        }
    }
}

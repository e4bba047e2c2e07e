/*
 * Lookups for surgery records and their configured form items. Each one runs through a private
 * helper that opens the Data ODBC connection and turns any failure into an exception. A surgery is
 * found by hospital, transaction and operative number, and its SM_ID key then selects verified
 * forms and the row of form values. SYS_COMPARISON supplies which tables and columns are shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using BaseClass;
using BaseClass.Data;

/// <summary>
/// 手術資料共用查詢
/// </summary>
public class Basic
{
    /// <summary>
    /// Sorts forms preoperative, intraoperative, postoperative whatever the letter case of the
    /// stored group.
    /// </summary>
    const string GroupOrder = "case LOWER(A.CP_SURGERYGROUP) when 'preoperative' then 1 when 'intraoperative' then 2 when 'postoperative' then 3 end";

    DataTable Query(string sSQL, params object[] parameters)
    {
        DataTable dt = new DataTable();
        DB db = DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Data));
        if (!db.GetDataTable(ref dt, sSQL, parameters))
            throw new Exception(db.Exception.Message);
        return dt;
    }

    /// <summary>
    /// 手術主檔的資料，找不到時為null
    /// </summary>
    DataRow GetSurgeryRow(string strHospitalID, string strTransID, string strOperativeNo)
    {
        DataTable dt = Query("select SM_ID, SM_SURGERYID from SURGERY_MAIN where SM_HOSPITALID=? and SM_TRANSID=? and SM_OPERATIVENO=?", strHospitalID, strTransID, strOperativeNo);
        return dt.Rows.Count == 0 ? null : dt.Rows[0];
    }

    /// <summary>
    /// 手術主檔的序號，找不到時為-1
    /// </summary>
    int GetSurgeryKey(string strHospitalID, string strTransID, string strOperativeNo)
    {
        DataRow dr = GetSurgeryRow(strHospitalID, strTransID, strOperativeNo);
        // -1 stands for no surgery; GetVerifyTables and GetSurgerySql pass it on as the key, so
        // they select by SM_ID -1.
        return dr == null ? -1 : System.Convert.ToInt32(dr["SM_ID"]);
    }

    public string GetSurgeryID(string strHospitalID, string strTransID, string strOperativeNo)
    {
        DataRow dr = GetSurgeryRow(strHospitalID, strTransID, strOperativeNo);
        return dr == null ? "" : dr["SM_SURGERYID"].ToString();
    }

    /// <summary>
    /// 手術代號所含的顯示項目，及其欄位型態(SYS_COLTYPE)與長度(SYS_COLLEN)；
    /// dtItem為其中的form(CP_SURGERYGROUP, CP_TABLENAME)，依術前、術中、術後排列
    /// </summary>
    public DataTable GetSurgeryColumns(string strSurgeryID, ref DataTable dtItem)
    {
        // The left join keeps items whose column is not found in the current schema, with
        // SYS_COLTYPE and SYS_COLLEN null; SYS_COLLEN is the character length for text columns and
        // the precision for numeric ones.
        DataTable dt = Query(@"
        select A.*, C.DATA_TYPE as SYS_COLTYPE,
        cast(coalesce(C.CHARACTER_MAXIMUM_LENGTH, C.NUMERIC_PRECISION) as signed) as SYS_COLLEN
        from SYS_COMPARISON A
        join SYS_SURGERYITEM I on I.SI_COMPARISONID=A.CP_COMPARISONID
        left join information_schema.COLUMNS C on C.TABLE_SCHEMA=database() and C.TABLE_NAME=A.CP_TABLENAME and C.COLUMN_NAME=A.CP_COLUMNNAME
        where A.CP_DISPLAY='Y' and I.SI_SURGERYID=?
        order by " + GroupOrder + ", A.CP_COMPARISONID", strSurgeryID);
        // Distinct (group, table) pairs keep the first-seen order of dt, so the forms list follows
        // the group order above, e.g. Pre Assessment, Anesthesia Record, Recovery.
        dtItem = dt.DefaultView.ToTable(true, "CP_SURGERYGROUP", "CP_TABLENAME");
        return dt;
    }

    /// <summary>
    /// 已驗證的form，以逗號分隔
    /// </summary>
    public string GetVerifyTables(string strHospitalID, string strTransID, string strOperativeNo)
    {
        DataTable dt = Query("select SV_TABLENAME from SGY_VERIFY where SM_ID=?", GetSurgeryKey(strHospitalID, strTransID, strOperativeNo));
        List<string> lst = new List<string>();
        foreach (DataRow dr in dt.Rows)
            lst.Add(dr["SV_TABLENAME"].ToString());
        return string.Join(",", lst.ToArray());
    }

    /// <summary>
    /// 手術資料的SQL：SM_OPERATIVENO及每個項目的欄位(CP_TABLENAME_CP_COLUMNNAME)；
    /// SQL中只有手術主檔的序號
    /// </summary>
    public string GetSurgerySql(string strHospitalID, string strTransID, string strOperativeNo)
    {
        DataTable dt = Query("select distinct CP_TABLENAME, CP_COLUMNNAME from SYS_COMPARISON where CP_DISPLAY='Y'");
        StringBuilder sbColumns = new StringBuilder("select M.SM_OPERATIVENO");
        StringBuilder sbTables = new StringBuilder(" from SURGERY_MAIN M");
        List<string> lstTables = new List<string>();
        foreach (DataRow dr in dt.Rows)
        {
            string sTable = dr["CP_TABLENAME"].ToString();
            // Covers every displayed item, not only those of this surgery; e.g. rows (A, X), (A,
            // Y), (B, Z) and key 7 give "select M.SM_OPERATIVENO, A.X as A_X, A.Y as A_Y, B.Z as
            // B_Z from SURGERY_MAIN M left join A on A.SM_ID=M.SM_ID left join B on
            // B.SM_ID=M.SM_ID where M.SM_ID=7".
            sbColumns.Append(", " + sTable + "." + dr["CP_COLUMNNAME"] + " as " + sTable + "_" + dr["CP_COLUMNNAME"]);
            if (!lstTables.Contains(sTable))
            {
                lstTables.Add(sTable);
                // Each table is joined once, and left joins keep the main row with nulls when a
                // form has no saved row.
                sbTables.Append(" left join " + sTable + " on " + sTable + ".SM_ID=M.SM_ID");
            }
        }
        return sbColumns.ToString() + sbTables + " where M.SM_ID=" + GetSurgeryKey(strHospitalID, strTransID, strOperativeNo);
    }

    /// <summary>
    /// 權限的功能清單，以逗號分隔，第2項為V時可驗證；沒有資料時各項皆無權限
    /// </summary>
    public string GetCompetence(string strAuthority)
    {
        DataTable dt = Query("select CM_COMPETENCE from SYS_COMPETENCE where CM_AUTHORITY=?", strAuthority);
        // Without a row "," is returned, which splits into two empty items, so a second item
        // exists but is never V.
        return dt.Rows.Count == 0 ? "," : dt.Rows[0]["CM_COMPETENCE"].ToString();
    }
}

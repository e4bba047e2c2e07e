/*
 * Serves a surgery search page and, through query-string actions, a per-record list of form tables
 * with verify and unverify buttons. Page_Load reads the grid, search and action parameters through
 * GetRequestValue. doUpdate returns a save message object and qryMap returns GetMapHtml's table;
 * both end the request. On first load, the grid's column and order settings and the JSON of
 * GetMenu and GetContent are placed on element attributes. GetMenu and GetContent both read the
 * displayed rows of SYS_COMPARISON in phase order. The login check is switched off for this page.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;

using BaseClass;
using BaseClass.Data;

// 02-03-06：手術資訊
[Program("02-03-06")]
public class Modules_Basic_mnt_Basic_mnt_06 : ProjBasePage
{
    protected HtmlGenericControl dialogSurgeryForm;
    protected HtmlGenericControl Basic_mnt_06;

    /// <summary>
    /// Basic
    /// </summary>
    Basic m_Basic = new Basic();

    // Local parameter
    string m_Action;
    /// <summary>
    /// 視窗大小
    /// </summary>
    string m_Size;
    /// <summary>
    /// 存取ROW
    /// </summary>
    string m_Index;
    /// <summary>
    /// 醫院別
    /// </summary>
    string m_HOSPITAL_ID;

    /// <summary>
    /// 查詢主治醫師
    /// </summary>
    string m_Doctor_ID;
    /// <summary>
    /// 查詢姓名
    /// </summary>
    string m_PATIENT_NAME;
    /// <summary>
    /// 查詢病歷號
    /// </summary>
    string m_PATIENT_ID;
    /// <summary>
    /// 手術日期(開始)
    /// </summary>
    string m_Date_of_AdmissionS;
    /// <summary>
    /// 手術日期(結束)
    /// </summary>
    string m_Date_of_AdmissionE;
    /// <summary>
    /// 出院日期(開始)
    /// </summary>
    string m_Date_of_DischargeS;
    /// <summary>
    /// 出院日期(結束)
    /// </summary>
    string m_Date_of_DischargeE;
    /// <summary>
    /// selected item
    /// </summary>
    string m_Value;
    /// <summary>
    /// 排序
    /// </summary>
    string m_KeyORDER;
    /// <summary>
    /// 取得顯示欄位
    /// </summary>
    string m_KeyCOLUMN;
    /// <summary>
    /// 取得grdid欄位
    /// </summary>
    string m_KeyGridColumn;

    private void GetRequestValue()
    {
        // get parameter
        // 讀取HospitalID
        m_HOSPITAL_ID = UserInfo.GetCurrent().login_SysType;

        m_Doctor_ID = GetQueryString<string>("qryDoctor_ID", "");
        m_PATIENT_NAME = GetQueryString<string>("qryPATIENT_NAME", "");
        m_PATIENT_ID = GetQueryString<string>("qryPATIENT_ID", "");
        m_Date_of_AdmissionS = GetQueryString<string>("qryDate_of_AdmissionS", "");
        m_Date_of_AdmissionE = GetQueryString<string>("qryDate_of_AdmissionE", "");
        m_Date_of_DischargeS = GetQueryString<string>("qryDate_of_DischargeS", "");
        m_Date_of_DischargeE = GetQueryString<string>("qryDate_of_DischargeE", "");

        // The order and column defaults are used when the query string omits them; m_KeyGridColumn
        // is derived from the column list through FilterL10nColumn.
        m_KeyORDER = GetQueryString<string>("order", " order by [PATIENT_ID] ", true);
        m_KeyCOLUMN = GetQueryString<string>("column", "[PATIENT_ID],[PATIENT_NAME],[Trans_ID],[GENDER],[Doctor],[SGY_SURGERYNAME],[Date_of_Admission],[Date_of_Discharge],[Function]", true);
        m_KeyGridColumn = FilterL10nColumn(m_KeyCOLUMN, "l10n_Basic_mnt_06");

        // get action
        m_Action = GetQueryString<string>("action", "");

        // dialog大小
        m_Size = GetQueryString<string>("size", "");
        // 存取ROW
        m_Index = GetQueryString<string>("index", "");

        // selected value
        m_Value = GetQueryString<string>("value", "@@");
    }

    /// <summary>
    /// Returning false turns off the base page's login check for this page.
    /// </summary>
    protected override bool IsCheckLogin
    {
        get
        {
            // 此頁面不檢查登入
            return false;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        GetRequestValue();

        // Each handled action writes its result as the whole response and ends the request before
        // any page setup.
        switch (m_Action)
        {
            // 更新
            case "doUpdate":
                Response.Clear();
                Response.Write(doSave());
                Response.End();
                return;

            // 驗證清單
            case "qryMap":
                Response.Clear();
                Response.Write(GetMapHtml(m_Value));
                Response.End();
                return;

            default:
                break;
        }

        if (!IsPostBack)
        {
            // Local
            Basic_mnt_06.Attributes["url"] = GetPageUrl();
            // The container gets the URL, the JSON parameters from sParams and the localized grid
            // column list, all of which are read from its attributes.
            Basic_mnt_06.Attributes["params"] = sParams();
            Basic_mnt_06.Attributes["column"] = m_KeyGridColumn;

            // Both tables are serialized to JSON attribute values on the dialog element.
            dialogSurgeryForm.Attributes["menu"] = BaseClass.Convert.ConvDtToJSon(GetMenu(),false);
            dialogSurgeryForm.Attributes["content"] = BaseClass.Convert.ConvDtToJSon(GetContent(),false);
        }
    }

    /// <summary>
    /// Produces a JSON object with URL-encoded column and order values, e.g. {"column": "...",
    /// "order": "..."}.
    /// </summary>
    private string sParams()
    {
        StringBuilder strRet = new StringBuilder();
        strRet.Append("{");
        strRet.Append("\"column\": \"" + UrlEncode(m_KeyCOLUMN) + "\",");
        strRet.Append("\"order\": \"" + UrlEncode(m_KeyORDER) + "\"");
        strRet.Append("}");
        return strRet.ToString();
    }
    // <summary>
    // 傳回手術detail資料
    // </summary>
    // <returns></returns>
    private string detailJSon(string sValue)
    {
        // Returns an empty string when the value does not split into three '@' parts. Otherwise it
        // returns the noDataFound l10n key or the exception message when the query fails, or the
        // rows as JSON.
        string sRet = "";
        DB db = DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Data));
        DataTable dtRet = new DataTable();

        if (sValue.Split('@').Length == 3)
        {
            StringBuilder sbSQL = new StringBuilder();
            if (!db.Query(ref dtRet, sbSQL.ToString(), null))
            {
                sRet = "{l10n_Common.noDataFound}";
                if (db.Exception != null)
                {
                    sRet = db.Exception.Message;
                }
            }
            else
            {
                sRet = BaseClass.Convert.ConvDtToJSon(dtRet);
            }
        }
        return sRet;
    }
    /// <summary>
    /// The surgery id comes from the selectSM_SURGERYID query value. The result is a message object
    /// built by ProjSettings.GenMsgObj, and the @-wrapped l10n keys inside it are meant for
    /// translation.
    /// </summary>
    private string doSave()
    {
        string sSurgeryID = GetQueryString<string>("selectSM_SURGERYID", "");

        DB db = DB.CreateDB(ProjSettings.GetSqlClientConnSettings(ProjSettings.DsnKinds.Data));
        try
        {
            return ProjSettings.GenMsgObj(ProjSettings.MsgKinds.Ok, "@l10n_Common.saveSuccess@");
        }
        catch (Exception e)
        {
            // On an exception the transaction is rolled back, the error is logged, and its message
            // is appended to the failure text.
            db.RollbackTrans();
            WriteErrorLog(e);
            return ProjSettings.GenMsgObj(ProjSettings.MsgKinds.Err, "@l10n_Common.saveFailed@<br/>" + e.Message);
        }
    }

    //<summary>
    //取得treeview map資訊
    //</summary>
    //<returns></returns>
    private string GetMapHtml(string sValue)
    {
        // Returns a three-column table (index, buttons, form name) with one row per displayed form
        // table, followed by a hidden input listing every comparison id. A value that does not
        // split into three '@' parts gives a single noDataFound row and an empty id list.
        StringBuilder sbRet = new StringBuilder();
        DataTable dtItems = new DataTable();

        sbRet.Append(@"
        <table class='GridView' style='table-layout:fixed'>
        <colgroup>
	        <col style='width: 10%' />
	        <col style='width: 20%' />
	        <col style='width: 70%' />
        </colgroup>
        <tr>
            <th class='Index'>No.</th>
            <th class='Center'>Function</th>
            <th>Form Name</th>
        </tr>");

        if (sValue.Split('@').Length == 3)
        {
            DataTable dtMenu = GetMenu();
            dtItems = GetContent();

            // The column is added here with no values, so Equals("Y") is false for every row: the
            // verify button stays visible and the unverify button gets the hide class.
            dtMenu.Columns.Add("CP_ISVERIFIED");
            bool bGetFuncV = false;
            bool bGetFuncU = false;
            // Members of the admin or root groups get both buttons; any other user can get only
            // the verify button.
            bool isadmin = (UserInfo.InAuthorityGroup("admin") || UserInfo.InAuthorityGroup("root"));
            if (isadmin)
            {
                bGetFuncV = true;
                bGetFuncU = true;
            }

            // 取得執行權限
            if(!isadmin)
            {
                // Only the second comma-separated entry of the competence string is checked, and
                // it needs "V" (any case). The string must contain at least one comma or indexing
                // [1] throws.
                string[] sCompetence = m_Basic.GetCompetence(UserInfo.GetCurrent().login_Authority).Split(',');
                if (sCompetence[1].ToUpper() == "V")
                {
                    bGetFuncV = true;
                }
            }
            // 取得手術驗證資料            
            for (int i = 0; i < dtMenu.Rows.Count; i++)
            {
                #region Menu

                sbRet.Append("<tr class='"+dtMenu.Rows[i]["CP_SURGERYGROUP"]+"'>");

                sbRet.Append(" <td class='Index'>" + (i + 1) + "</td>");
                sbRet.Append(" <td class='Center'>" + 
                    (bGetFuncV ? "<input type='button' class='btnVerify "+ (dtMenu.Rows[i]["CP_ISVERIFIED"].Equals("Y") ? "hide" : "") +"' l10n='{l10n_Basic_mnt_06.btnVerify}' />" : "") +
                    (bGetFuncU ?  "<input type='button' class='btnUnverify "+ (dtMenu.Rows[i]["CP_ISVERIFIED"].Equals("Y") ? "" : "hide")+"' l10n='{l10n_Basic_mnt_06.btnUnverify}' />" : "") +
                    "<input type='hidden' id='hid" + dtMenu.Rows[i]["CP_TABLENAME"] + "' value='"+m_Value+"@"+dtMenu.Rows[i]["CP_TABLENAME"]+"' />" +
                    "</td>");
                sbRet.Append(" <td>" + dtMenu.Rows[i]["CP_TABLENAME"].ToString().Replace("_"," ") + "</td>");
                sbRet.Append("</tr>");
                #endregion
            }
            
        }            
        else
        {
            sbRet.Append("<tr><td colspan='3'><span l10n='{l10n_Common.noDataFound}'></span></td></tr>");
        }
        sbRet.Append("</table>");

        //the definition of Comparison
        sbRet.Append("<input type='hidden' id='hidCP_CID' value='" + string.Join(",", Array.ConvertAll<DataRow, string>(dtItems.Select(),
            dr => dr["CP_COMPARISONID"].ToString())) + "'>");
        return sbRet.ToString();
    }
    // <summary>
    // 取得手術包含項目
    // </summary>
    // <returns></returns>
    private DataTable GetMenu()
    {
        // Lists each distinct group and table pair, with "SGY_" removed and underscores turned
        // into spaces. Rows are sorted by phase (preoperative 1, intraoperative 2, postoperative
        // 3) and then by the highest comparison id of the pair. A failed query with no exception
        // returns null.
        DataTable dt = new DataTable();
        DB db = DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Data));

        string strSQL = "";
        strSQL = @"
        select
        distinct CP_SURGERYGROUP,
        REPLACE(REPLACE(CP_TABLENAME,'SGY_',''),'_',' ') as CP_TABLENAME,
        case LOWER(CP_SURGERYGROUP)
            when 'preoperative' then 1
            when 'intraoperative' then 2
            when 'postoperative' then 3
        end as CP_ORDER,
        (select max(CP_COMPARISONID) from SYS_COMPARISON B where A.CP_SURGERYGROUP+A.CP_TABLENAME=B.CP_SURGERYGROUP+B.CP_TABLENAME) as CP_MAXID
        from SYS_COMPARISON A
        where CP_DISPLAY='Y'
        order by CP_ORDER,CP_MAXID
        ";
        
        if (!db.Query(ref dt, strSQL, null))
        {
            if (db.Exception != null)
                throw new Exception(db.Exception.Message);
            return null;
        }

        // The two sort helper columns are dropped after sorting so the JSON and the map see only
        // group and table name.
        dt.Columns.Remove("CP_ORDER");
        dt.Columns.Remove("CP_MAXID");

        return dt;
    }

    /// <summary>
    /// Returns every displayed comparison row with the same name clean-up as GetMenu, sorted by
    /// phase and then id. CP_ORDER stays in the result; null is returned on a failed query without
    /// an exception.
    /// </summary>
    private DataTable GetContent()
    {
        DataTable dt = new DataTable();
        DB db = DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Data));

        string strSQL = "";
        strSQL = @"
        select
        CP_COMPARISONID, CP_TOOLTIP,CP_SURGERYGROUP,
        REPLACE(REPLACE(CP_TABLENAME,'SGY_',''),'_',' ') as CP_TABLENAME,
        case LOWER(CP_SURGERYGROUP)
        when 'preoperative' then 1
        when 'intraoperative' then 2
        when 'postoperative' then 3
        end as CP_ORDER,
        REPLACE(CP_COLUMNNAME,'_',' ') as CP_COLUMNNAME
        from SYS_COMPARISON A
        where CP_DISPLAY='Y'
        order by CP_ORDER,CP_COMPARISONID
        ";

        if (!db.Query(ref dt, strSQL, null))
        {
            if (db.Exception != null)
                throw new Exception(db.Exception.Message);
            return null;
        }
        
        return dt;
    }

}

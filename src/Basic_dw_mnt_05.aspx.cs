/*
 * Builds the HTML for one surgery record's form: a menu of its form tables, then one block per
 * table holding a two-cell grid of label and input per column. Page_Load calls GetRequestValue.
 * For the qryDetail action it writes that HTML as the whole response; on first load it stores it
 * in hidHtml. GetSurgeryHtml resolves the surgery id and asks m_Basic for the column and table
 * definitions and the list of verified tables. It loads the record's values through GetSurgeryData
 * and calls GetRadioHtml for each radio field. Inputs belonging to verified tables are written
 * disabled.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI.HtmlControls;

using BaseClass;
using BaseClass.Data;

// 02-03-05：術前術中展示表
[Program("02-03-05")]
public class Modules_Basic_dw_Basic_dw_mnt_05 : ProjBasePage
{
    protected HtmlInputHidden hidHtml;
    protected HtmlGenericControl Basic_dw_mnt_05;

    Basic m_Basic = new Basic ();

    // Local parameter
    string m_Action;
    /// <summary>
    /// Filled by GetRequestValue at the start of every request and read later by GetSurgeryHtml.
    /// Hospital, trans and operative number together select the surgery record.
    /// </summary>
    string m_HOSPITAL_ID;
    string m_TransID;
    string m_OperativeNo;
    string m_SurgeryID;

    private void GetRequestValue ()
    {
        // get parameter
        m_HOSPITAL_ID = GetQueryString<string>("hospitalid","");
        // Replaces the hospitalid query value read on the line above, so every lookup uses the
        // logged-in user's login_SysType as the hospital id.
        m_HOSPITAL_ID = UserInfo.GetCurrent().login_SysType;
        m_TransID = GetQueryString<string>("transid","");
        m_OperativeNo= GetQueryString<string>("opno","");
        m_SurgeryID = GetQueryString<string>("surgeryid","");
        
        // get action
        m_Action = GetQueryString<string>("action","");
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        GetRequestValue();
        // action
        switch(m_Action)
        {
            // For action=qryDetail, the form HTML becomes the entire response body. Response.End
            // ends the request, so no page markup is appended after it.
            case "qryDetail" :
                Response.Clear();
                Response.Write(GetSurgeryHtml());
                Response.End();
                return;
            default :
                break;
        }

        // Only the first GET builds the form into the hidden field; postbacks do not rebuild it.
        if (!IsPostBack)
        {
            Basic_dw_mnt_05.Attributes["url"] = GetPageUrl();
            hidHtml.Value = GetSurgeryHtml();
        }
    }

    /// <summary>
    /// Returns a menu div followed by a contentarea div. dtItem supplies one entry per form table
    /// (CP_TABLENAME, CP_SURGERYGROUP), and dtColumns supplies that table's columns. Each column's
    /// value is read from drSurgeryDef under the name table_column.
    /// </summary>
    private string GetSurgeryHtml()
    {        
        StringBuilder sbRet = new StringBuilder();
        DataTable dtColumns = new DataTable();
        DataTable dtItem = new DataTable();

        string sSurgeryID = m_SurgeryID;
        // An empty surgeryid query value makes the id be looked up from hospital, trans and
        // operative number instead.
        if (sSurgeryID == "")
        {
            // surgeryid不存在，找出surgeryid
            sSurgeryID = m_Basic.GetSurgeryID(m_HOSPITAL_ID, m_TransID, m_OperativeNo);
        }

        // 判斷狀態
        dtColumns = m_Basic.GetSurgeryColumns(sSurgeryID, ref dtItem);

        // 找出已驗證的table
        string sVerifyTables = m_Basic.GetVerifyTables(m_HOSPITAL_ID, m_TransID, m_OperativeNo);

        // 取得資料
        DataRow drSurgeryDef = GetSurgeryData(m_HOSPITAL_ID, m_TransID, m_OperativeNo);

        // 讓手術介面分開呈現
        sbRet.Append("<div class='menu'><ul>");
        // Each menu item links to its content block through linkid, which is the table name with
        // underscores removed, matching the div id written in the second loop. Underscores become
        // spaces in the visible text.
        foreach (DataRow drI in dtItem.Rows)
        {
            sbRet.Append("<li class='" + drI["CP_SURGERYGROUP"] + " ui-corner-all' linkid='div" + drI["CP_TABLENAME"].ToString().Replace("_","") + "' tabindex='0'>" + drI["CP_TABLENAME"].ToString().Replace("_"," ") + "</li>");
        }
        sbRet.Append("</ul></div>");

        sbRet.Append("<div class='contentarea'>");

        foreach (DataRow drI in dtItem.Rows)
        {
            // 判斷是否停用
            bool bdisabled = false;
            // Wrapping both sides in commas matches whole names only. For example, with
            // "SGY_A,SGY_B" the test looks for ",SGY_B," inside ",SGY_A,SGY_B,", so a table whose
            // name is only a prefix of another does not match.
            if (("," + sVerifyTables + ",").Contains("," + drI["CP_TABLENAME"].ToString() + ","))
            {
                bdisabled = true;
            }

            // The filter is set on the table's shared DefaultView, replacing the previous table's
            // filter each pass. A table with no matching columns gets no content block, although
            // its menu item was already written above.
            DataView dv = dtColumns.DefaultView;
            dv.RowFilter = "CP_TABLENAME='" + drI["CP_TABLENAME"] + "'";
            if (dv.Count > 0)
            {

            // 每筆Table含1個form(div)，並預設會隱藏
            sbRet.Append("<div id='div" + drI["CP_TABLENAME"].ToString().Replace("_", "") + "' class='block'>");
 
            // 每個form會有一個title
            sbRet.Append("<h1 class='"+drI["CP_SURGERYGROUP"].ToString()+" ui-corner-top inlineblock'>" + drI["CP_TABLENAME"].ToString().Replace("_", " ") + "&nbsp;&nbsp;");
            sbRet.Append("</h1>");

            // form(div)裡是一個table
            sbRet.Append("<table class='ui-custom-formview' style='table-layout:fixed'>");
            
            // 每個table裡面會自動產生tr，從dtItem獲得
            // 第1格是名稱，第2格是item，所以都是2格
            foreach (DataRowView drvI in dv)
            {
                // 第1格：名稱
                
                // 第2格：item
                string strItem = "";
                // drSurgeryDef must have a column with this exact name; DataRow's string indexer
                // throws ArgumentException for an unknown column.
                string sName = drvI["CP_TABLENAME"] + "_" + drvI["CP_COLUMNNAME"];
                string disabled = bdisabled ? " disabled='disabled'" : "";
                // A CP_ISNULL of "n" (any case) marks the field as required through the extra
                // "needed" class.
                string needStyle = drvI["CP_ISNULL"].ToString().ToLower() == "n" ? " needed" : "";
                // Only "0" (radio) and "2" (text) produce a control; any other type leaves strItem
                // empty, but the label row is still written.
                switch (drvI["CP_TYPE"].ToString())
                {
                    case "0" : // radio
                        // 建立選項design時系統代號做查詢條件
                        {
                            string strWordType = drvI["CP_COLUMNREFCODE"].ToString();
                            bool bneeded = drvI["CP_ISNULL"].ToString().ToLower() == "n";
                            bool bother = drvI["CP_OTHER"].ToString().ToLower() == "y";
                            // An empty CP_OTHERLENGTH becomes 0, which GetRadioHtml treats as no
                            // length attribute on the free-text box.
                            int iothermaxlength = drvI["CP_OTHERLENGTH"].ToString() == "" ? 0 : System.Convert.ToInt16(drvI["CP_OTHERLENGTH"]);
                            strItem = GetRadioHtml(sName, strWordType, bdisabled, bneeded, bother, iothermaxlength, drSurgeryDef[sName].ToString());
                        }
                        break;
                    case "2" : // textbox
                        string stype = drvI["SYS_COLTYPE"].ToString();
                        string reg = "";
                        string width = "";
                        string style = " style=''";
                        string strMaxLength = " maxlength='";
                        // The length comes from CP_TEXTLENGTH when set, otherwise from the
                        // column's SYS_COLLEN. It is read before the -1 substitution below, so reg
                        // always carries a real number.
                        string strLength = (drvI["CP_TEXTLENGTH"].ToString() == "") ? 
                                            drvI["SYS_COLLEN"].ToString() : 
                                            drvI["CP_TEXTLENGTH"].ToString();

                        string maxlength = strMaxLength + strLength + "'";
                        switch (stype)
                        {
                            case "decimal" :
                                // Numeric types get stype and maxlength. For example, with
                                // CP_TEXTLENGTH empty, SYS_COLLEN "10" and type int, reg is "
                                // stype='int' maxlength='10'", while sTextMaxLength below stays
                                // empty.
                                reg = " stype='float'" + maxlength;
                                break;
                            case "int" :
                                reg = " stype='int'" + maxlength;
                                break;
                            // Datetime columns are only relabelled as custom='date' and get no
                            // stype or maxlength through reg.
                            case "datetime" :
                                stype = "date";
                                break;
                        }
                        // 小於0時表示無限制
                        if (drvI["CP_TEXTLENGTH"].ToString() == "")
                        {
                            // This writes -1 back into the filtered dtColumns row, so the next
                            // line treats an unset length as unlimited and omits its own
                            // maxlength.
                            drvI["CP_TEXTLENGTH"] = -1;
                        }
                        string sTextMaxLength = System.Convert.ToInt16(drvI["CP_TEXTLENGTH"]) == -1 ?
                            "" : 
                            " maxlength='" + (drvI["CP_TEXTLENGTH"].ToString() == "" ?
                            drvI["SYS_COLLEN"].ToString() :
                            drvI["CP_TEXTLENGTH"].ToString()) + "'";
                        // The stored value is attribute-encoded so quotes in the data cannot end
                        // the value attribute.
                        string sValue = " value='" + System.Web.HttpUtility.HtmlAttributeEncode(drSurgeryDef[sName].ToString()) + "'";
                        stype = " custom='" + stype + "'";
                        switch(drvI["CP_COLUMNNAME"].ToString())
                        {
                            // These number columns always show the record's SM_OPERATIVENO and are
                            // always read-only, whatever the table's verified state.
                            case "ICU_No" :
                            case "Operative_No" :
                            case "Examine_No" :
                                // 手術編號
                                sValue = " value='" + System.Web.HttpUtility.HtmlAttributeEncode(drSurgeryDef["SM_OPERATIVENO"].ToString()) + "'";
                                disabled = " disabled='disabled'";
                                break;
                            default :
                                break;
                        }
                        
                        // The txt prefix plus sName gives each input an id that is unique per
                        // table and column; the param class, plus needed when required, is added
                        // alongside.
                        strItem = "<input type='text' id='txt" + sName + "' " + sValue + sTextMaxLength + stype + reg + " class='param" + needStyle + "' " + width + style + disabled + "/>";
                        break;
                    default :
                        break;
                }

                // The row id carries CP_COMPARISONID.
                sbRet.Append("<tr id='trCID" + drvI["CP_COMPARISONID"] + "'>");
                sbRet.Append("<td class='ui-widget-header ui-custom-formview-header' style='text-align:left;' >");
                sbRet.Append("<label for='chk" + drvI["CP_COMPARISONID"] + "' class='rightspace'>" + drvI["CP_COLUMNNAME"].ToString().Replace("_"," ") + "</label>");
                if (drvI["CP_TOOLTIP"].ToString() != "")
                {
                    // The tooltip text is placed into the title attribute as stored, without
                    // encoding.
                    sbRet.Append("<span class='inlineblock ui-icon ui-icon-info' title='" + drvI["CP_TOOLTIP"].ToString() + "'></span>");
                }
                sbRet.Append("</td>");
                sbRet.Append("<td class='ui-widget-header ui-custom-formview-content'>" + strItem + "</td>");
                sbRet.Append("</tr>");
            }
            sbRet.Append("</table>");
            sbRet.Append("</div>");

            }
        }
        sbRet.Append("</div>");
        return sbRet.ToString();
    }
    // <summary>
    // 取得Radtio HTML
    // </summary>
    // <param name="strID">代入成DIV ID</param>
    // <param name="strType">選項VALUE value</param>
    // <param name="strSelectValue">選擇的值(※有需要時使用，資料輸入或是資料回傳)</param>
    // <returns></returns>
    private string GetRadioHtml(string strID, string strType, bool bdisabled, bool bneeded, bool bother, int iothermaxlength, string strSelectValue)
    {
        // Builds a div of radio buttons for one field from the BSC word type strType, with one
        // radio per option whose display is not "n". Labels come from localizedValue, and ids
        // embed the literal l10n key text. All radios share the name div+strID so only one can be
        // selected.
        StringBuilder sbRadioHtml = new StringBuilder();
        DataTable dtType = ProjSettings.GetWordTypeTable("BSC", strType); 

        string sLang, sChecked;
        string disabled = bdisabled ? " disabled='disabled'" : "";
        string needStyle = bneeded ? " needed" : "";
        string sother = bother ? " other='true'" : "";
        // The limit is written as the othermaxlength attribute on the wrapper div only when
        // positive; 0 adds nothing.
        string othermaxlength = iothermaxlength > 0 ? " othermaxlength='" + iothermaxlength + "'" : "";
        sbRadioHtml.Append("<div id='div" + strID + "' class='inlineblock param" + needStyle + "' custom='radio' " + sother + othermaxlength + disabled + ">");

        foreach (DataRow drI in dtType.Rows)
        {
            if (drI["display"].ToString().ToLower() == "n")
                continue;

            sLang = "{l10n_Word_BSC." + strType + "_" + drI["value"] + "}";

            // An option is pre-checked only on an exact string match between its value and the
            // stored value.
            sChecked = drI["value"].ToString() == strSelectValue ? " checked='checked'" : "";

            sbRadioHtml.Append("<div class='inlineblock rightspace'>");
            sbRadioHtml.Append("<input type='radio' name='div" + strID + "' id='radio_div" + strID + "_" + sLang + "' value='" + drI["value"] + "' " + sChecked + disabled + ">");
            sbRadioHtml.Append("<label for='radio_div" + strID + "_" + sLang + "'>" + localizedValue(strType + "_" + drI["value"], "l10n_Word_BSC") + "</label>");
            sbRadioHtml.Append("</div>");
        }

        if (bother)
        {
            // The "other" radio is checked when no listed option matched and the stored value is
            // not empty. For example, with options "1" and "2" and a stored "abc", nothing above
            // is checked, so "other" is checked and its text box shows "abc".
            sChecked = sbRadioHtml.ToString().IndexOf("checked='checked'") == -1 && strSelectValue != "" ? " checked='checked'" : "";
            // An unchecked "other" radio is always disabled; a checked one keeps the field's
            // disabled state.
            disabled = sChecked == "" ? " disabled='disabled'" : disabled;
            othermaxlength = iothermaxlength > 0 ? " maxlength='" + iothermaxlength + "'" : "";
            sbRadioHtml.Append("<div class='inlineblock rightspace'>");
            sbRadioHtml.Append("<input type='radio' name='div" + strID + "' id='radio_div" + strID + "_other' " + sChecked + disabled + ">");
            // The text box is disabled only when the whole field is; it shows the stored value
            // only when "other" was chosen.
            sbRadioHtml.Append("<input mainid='radio_div" + strID + "_other' class='other' type='text' value='" + (sChecked == "" ? "" : System.Web.HttpUtility.HtmlAttributeEncode(strSelectValue)) + "' " + othermaxlength + (bdisabled ? " disabled='disabled'" : "") + " maxlength='" + iothermaxlength + "'>");
            sbRadioHtml.Append("</div>");
        }
        sbRadioHtml.Append("</div>");

        return sbRadioHtml.ToString();
    }
    // <summary>
    // 取得資料
    // </summary>
    // <param name="strHospitalID"></param>
    // <param name="strTransID"></param>
    // <param name="strOperativeNo"></param>
    // <returns></returns>
    private DataRow GetSurgeryData(string strHospitalID, string strTransID, string strOperativeNo)
    {
        // Returns the surgery's data row from the SQL built by m_Basic.GetSurgerySql. When no row
        // is returned, it returns a blank row with the same columns so that callers' column
        // lookups still work and every value's ToString gives "".
        DataRow drRet = null;
        DB db = DB.CreateDB(ProjSettings.GetOdbcConnSettings(ProjSettings.DsnKinds.Data));
        try
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append(m_Basic.GetSurgerySql(strHospitalID, strTransID, strOperativeNo));

            if (!db.Query(ref drRet, sbSQL.ToString(), null))
            {
                // A reported database exception is rethrown; a false result without one means the
                // query found no row.
                if (db.Exception != null)
                    throw new Exception(db.Exception.Message);

                DataTable dtRet = new DataTable();
                db.GetDataTable(ref dtRet, sbSQL.ToString(), null);
                drRet = dtRet.NewRow();
                // Every column is then set to DBNull explicitly, so no column default survives in
                // the blank row.
                DB.CreatEmptyRow(ref drRet, dtRet);
                foreach (DataColumn dc in drRet.Table.Columns)
                {
                    drRet[dc.ColumnName] = DBNull.Value;
                }
            } 
        }
        catch (Exception)
        {
            throw; 
        }
        return drRet;
    }

}

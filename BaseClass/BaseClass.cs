/*
 * Shared web plumbing for the pages. ProjBasePage checks sign-in at init: while IsCheckLogin is
 * true and nothing is stored in session under the UserInfo key, it redirects to the forms login
 * URL with a ReturnUrl. ProjBasePage also reads typed query-string values, looks up resource text
 * and filters grid columns. UserInfo keeps the signed-in user in session, and its GetCurrent never
 * returns null. ProjSettings names connection strings after a DsnKinds value and runs word-type
 * lookups through DB. Convert writes DataTables and message objects as JSON by hand, with a mode
 * that escapes HTML-sensitive characters so the text can sit inside markup.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.Security;

using BaseClass.Data;

namespace BaseClass
{
    /// <summary>
    /// 程式代號
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProgramAttribute : Attribute
    {
        public readonly string ProgramID;

        public ProgramAttribute(string sProgramID)
        {
            ProgramID = sProgramID;
        }
    }

    /// <summary>
    /// 頁面共用基底
    /// </summary>
    public class ProjBasePage : System.Web.UI.Page
    {
        /// <summary>
        /// 是否檢查登入
        /// </summary>
        protected virtual bool IsCheckLogin
        {
            get { return true; }
        }

        protected override void OnInit(EventArgs e)
        {
            // 未登入時導向登入頁，並帶回原頁面
            if (IsCheckLogin && !UserInfo.IsSignedIn)
            {
                // The ReturnUrl carries the full raw URL with its query, encoded so its own ? and
                // & stay inside one parameter; passing true ends the response, so no page code
                // runs for a visitor who is not signed in.
                Response.Redirect(FormsAuthentication.LoginUrl + "?ReturnUrl=" + UrlEncode(Request.RawUrl), true);
            }
            base.OnInit(e);
        }

        /// <summary>
        /// Returns oDefault when the parameter is absent or empty. Otherwise it converts with the
        /// invariant culture, so "62.5" reads as a double on any server culture, and ?id=5 with T
        /// int gives 5. Text that does not convert makes ChangeType throw rather than fall back to
        /// the default. bUrlDecode decodes once more on top of the decoding ASP.NET already applied
        /// to QueryString.
        /// </summary>
        protected T GetQueryString<T>(string sName, T oDefault, bool bUrlDecode = false)
        {
            string sValue = Request.QueryString[sName];
            if (string.IsNullOrEmpty(sValue))
                return oDefault;
            if (bUrlDecode)
                sValue = HttpUtility.UrlDecode(sValue);
            return (T)System.Convert.ChangeType(sValue, typeof(T), CultureInfo.InvariantCulture);
        }

        protected string GetPageUrl()
        {
            return Request.Path;
        }

        protected string UrlEncode(string sValue)
        {
            return HttpUtility.UrlEncode(sValue);
        }

        protected void WriteErrorLog(Exception e)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("s") + " " + Request.RawUrl + " " + e);
        }

        /// <summary>
        /// 取得App_GlobalResources中的文字，找不到時為空字串
        /// </summary>
        protected string localizedValue(string sKey, string sL10nClass)
        {
            // System.Convert is named in full because Convert alone means this namespace's JSON
            // class; its ToString turns the null of a missing key into the empty string that
            // FilterL10nColumn tests for.
            return System.Convert.ToString(HttpContext.GetGlobalResourceObject(sL10nClass, sKey));
        }

        /// <summary>
        /// 取得grid欄位([A],[B])及其名稱，沒有名稱的欄位不顯示
        /// </summary>
        protected string FilterL10nColumn(string sColumns, string sL10nClass)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("name");
            dt.Columns.Add("caption");
            foreach (string sColumn in sColumns.Split(','))
            {
                // Strips spaces and brackets, so "[Trans_ID], [Function]" gives the names Trans_ID
                // and Function; a name with no resource entry is dropped, e.g. only Trans_ID is
                // kept when Function has no caption.
                string sName = sColumn.Trim().TrimStart('[').TrimEnd(']');
                string sCaption = localizedValue(sName, sL10nClass);
                if (sCaption != "")
                    dt.Rows.Add(sName, sCaption);
            }
            return Convert.ConvDtToJSon(dt, false);
        }
    }

    /// <summary>
    /// 登入者資訊(存於Session)
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        /// <summary>
        /// All static members read and write the current request's session under this one key, so
        /// they need HttpContext.Current with session state available.
        /// </summary>
        const string SessionKey = "UserInfo";

        /// <summary>
        /// 醫院別
        /// </summary>
        public string login_SysType = "";
        public string login_Authority = "";
        /// <summary>
        /// 權限群組，以逗號分隔
        /// </summary>
        public string login_Groups = "";

        public static bool IsSignedIn
        {
            get { return HttpContext.Current.Session[SessionKey] != null; }
        }

        public static UserInfo GetCurrent()
        {
            // When nobody is signed in this returns a fresh UserInfo with empty fields that is not
            // stored, so callers get empty strings rather than null.
            return (HttpContext.Current.Session[SessionKey] as UserInfo) ?? new UserInfo();
        }

        public static void SignIn(UserInfo user)
        {
            HttpContext.Current.Session[SessionKey] = user;
        }

        public static bool InAuthorityGroup(string sGroup)
        {
            // Wrapping both sides in commas matches whole entries only: with groups "staff,root",
            // "root" finds ",root," but "roo" does not, and entries padded with spaces never
            // match.
            return ("," + GetCurrent().login_Groups + ",").Contains("," + sGroup + ",");
        }
    }

    public static class ProjSettings
    {
        public enum DsnKinds { Data }

        public enum MsgKinds { Ok, Err }

        public static ConnectionStringSettings GetOdbcConnSettings(DsnKinds kind)
        {
            // The name is the enum name plus a suffix, so DsnKinds.Data reads the connection
            // string named "Data.Odbc".
            return ConfigurationManager.ConnectionStrings[kind + ".Odbc"];
        }

        public static ConnectionStringSettings GetSqlClientConnSettings(DsnKinds kind)
        {
            return ConfigurationManager.ConnectionStrings[kind + ".SqlClient"];
        }

        /// <summary>
        /// 取得詞彙類別的選項(value, display)
        /// </summary>
        public static DataTable GetWordTypeTable(string sSystem, string sType)
        {
            DataTable dt = new DataTable();
            DB db = DB.CreateDB(GetOdbcConnSettings(DsnKinds.Data));
            // Values bind to the ? marks in order; on failure only the message of DB's stored
            // exception is rethrown.
            if (!db.GetDataTable(ref dt, "select WT_VALUE as value, WT_DISPLAY as display from SYS_WORDTYPE where WT_SYSTEM=? and WT_TYPE=? order by WT_ORDER", new object[] { sSystem, sType }))
                throw new Exception(db.Exception.Message);
            return dt;
        }

        public static string GenMsgObj(MsgKinds kind, string sMessage)
        {
            // kind prints as its enum name, so Ok gives {"kind":"Ok","message":"..."}; the message
            // is JSON-escaped without the HTML escaping.
            return "{\"kind\":\"" + kind + "\",\"message\":" + Convert.ToJSonString(sMessage, false) + "}";
        }
    }

    public static class Convert
    {
        public static string ConvDtToJSon(DataTable dt)
        {
            return ConvDtToJSon(dt, true);
        }

        /// <summary>
        /// DataTable轉成JSON陣列；bHtmlSafe時跳脫&lt; &gt; &amp; '，可直接寫入HTML
        /// </summary>
        public static string ConvDtToJSon(DataTable dt, bool bHtmlSafe)
        {
            StringBuilder sb = new StringBuilder("[");
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(sb.Length > 1 ? ",{" : "{");
                foreach (DataColumn dc in dt.Columns)
                {
                    sb.Append((dc.Ordinal > 0 ? "," : "") + ToJSonString(dc.ColumnName, bHtmlSafe) + ":");
                    object o = dr[dc];
                    // DBNull becomes null, bool a JSON literal, and the listed numeric types bare
                    // numbers in the invariant culture so decimals use a point; every other type,
                    // such as DateTime or byte, is written as a quoted string.
                    if (o == DBNull.Value)
                        sb.Append("null");
                    else if (o is bool)
                        sb.Append((bool)o ? "true" : "false");
                    else if (o is int || o is long || o is short || o is decimal || o is double || o is float)
                        sb.Append(System.Convert.ToString(o, CultureInfo.InvariantCulture));
                    else
                        sb.Append(ToJSonString(System.Convert.ToString(o, CultureInfo.InvariantCulture), bHtmlSafe));
                }
                sb.Append("}");
            }
            return sb.Append("]").ToString();
        }

        internal static string ToJSonString(string s, bool bHtmlSafe)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c < ' ' || (bHtmlSafe && "<>&'".IndexOf(c) >= 0))
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                else
                    sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}

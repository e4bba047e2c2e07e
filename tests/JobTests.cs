/*
 * Acceptance tests that call the running web app over HTTP and check the HTML and JSON it returns
 * for the two surgery pages. Each HttpClient keeps its own cookie jar, so signing in once gives
 * that client a session. Redirects are not followed, so a 302 can be inspected. Helpers pull one
 * attribute or one opening tag out of the markup with regular expressions. A missing tag yields an
 * empty string, which makes the following Contains assertion fail.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

// The jobs of pages 02-03-05 and 02-03-06 over HTTP, on the sample of db/sample.sql.
public class JobTests
{
    /// <summary>
    /// APP_URL overrides the address of the app under test.
    /// </summary>
    static readonly string App = Environment.GetEnvironmentVariable("APP_URL") ?? "http://127.0.0.1:8085";
    const string Page05 = "/src/Basic_dw_mnt_05.aspx", Page06 = "/src/Basic_mnt_06.aspx";
    const string Surgery1 = "surgeryid=S01&transid=T001&opno=OP001";

    // a browser's session, signed in through the stand-in where signIn names the user
    static HttpClient Client(string signIn = null)
    {
        // Because redirects are off, the sign-in response itself sets the session cookie in the
        // container, and it is disposed unread.
        var c = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(App) };
        if (signIn != null)
            c.GetAsync("/stubs/SignIn.aspx?" + signIn).Result.Dispose();
        return c;
    }

    static string Get(HttpClient c, string url) => c.GetStringAsync(url).Result;

    /// <summary>
    /// Takes the first attribute with that name preceded by a space and HTML-decodes its value; no
    /// match gives an empty string.
    /// </summary>
    static string Attr(string html, string name) => WebUtility.HtmlDecode(Regex.Match(html, " " + name + "=\"([^\"]*)\"").Groups[1].Value);

    // the form that hidHtml of 02-03-05 holds
    static string Form(string query) => HidHtml(Get(Client("hospital=H1"), Page05 + "?" + query));

    /// <summary>
    /// Searching from id="hidHtml" makes Attr take that element's value; a page without it makes
    /// Substring throw on -1.
    /// </summary>
    static string HidHtml(string page) => Attr(page.Substring(page.IndexOf("id=\"hidHtml\"")), "value");

    static string Detail(string query) => Get(Client("hospital=H1"), Page05 + "?action=qryDetail&" + query);

    /// <summary>
    /// Matches an opening tag whose single-quoted id equals id exactly, since Regex.Escape keeps
    /// the braces and dots of localization ids literal.
    /// </summary>
    static string Tag(string html, string id) => Regex.Match(html, "<[^<>]*id='" + Regex.Escape(id) + "'[^>]*>").Value;

    static string Map(string signIn, string value = "H1@T001@OP001") => Get(Client(signIn), Page06 + "?action=qryMap&value=" + value);

    /// <summary>
    /// Encoded twice so that one layer of encoding survives the server's own query-string decoding,
    /// which the params attribute below is expected to echo.
    /// </summary>
    static string DoubleEncoded(string s) => Uri.EscapeDataString(WebUtility.UrlEncode(s));

    [Fact]
    public void FormOfTheSurgeryWithItsSavedValues()
    {
        string f = Form(Surgery1);
        foreach (string form in new[] { "PreAssessment", "AnesthesiaRecord", "Recovery" })
        {
            Assert.Contains("linkid='divSGY" + form + "'", f);
            Assert.Contains("<div id='divSGY" + form + "' class='block'>", f);
        }
        // The saved ASA value shows as the checked radio, and ASA_4 must not appear anywhere in
        // this form.
        Assert.Contains("checked='checked'", Tag(f, "radio_divSGY_Pre_Assessment_ASA_Class_{l10n_Word_BSC.ASA_2}"));
        Assert.Contains(">ASA II</label>", f);
        Assert.DoesNotContain("ASA_4", f);
        // Number inputs carry their type in custom and stype and a maxlength, and show the saved
        // value.
        Assert.Contains("value='62.5' custom='decimal' stype='float' maxlength='5'", Tag(f, "txtSGY_Pre_Assessment_Weight"));
        Assert.Contains("value='350' custom='int' stype='int' maxlength='10'", Tag(f, "txtSGY_Anesthesia_Record_Blood_Loss"));
        Assert.Contains("custom='date'", Tag(f, "txtSGY_Anesthesia_Record_Start_Time"));
        Assert.Contains("value='Stable' maxlength='100' custom='varchar'", Tag(f, "txtSGY_Recovery_Note"));
        Assert.Contains("<span class='inlineblock ui-icon ui-icon-info' title='ASA physical status'>", f);
        // The operative number input is disabled and filled from the surgery row.
        Assert.Contains("value='OP001' custom='varchar' class='param'  style='' disabled='disabled'", Tag(f, "txtSGY_Pre_Assessment_Operative_No"));
    }

    [Fact]
    public void SurgeryIdFoundFromTransIdAndOpNo()
    {
        // No surgeryid is sent, so the page must find the surgery from transid and opno; this
        // surgery has no Anesthesia Record form.
        string f = Detail("transid=T002&opno=OP002");
        Assert.Contains("linkid='divSGYRecovery'", f);
        Assert.DoesNotContain("AnesthesiaRecord", f);
        Assert.Contains("checked='checked'", Tag(f, "radio_divSGY_Pre_Assessment_ASA_Class_{l10n_Word_BSC.ASA_3}"));
        // Apostrophes and < come back as HTML entities inside single-quoted attributes.
        Assert.Contains("value='Pt&#39;s pain &lt;3 at rest'", Tag(f, "txtSGY_Recovery_Note"));
        Assert.Contains("value='Pipe, &#39;rarely&#39;'", Regex.Match(f, "<input mainid='radio_divSGY_Pre_Assessment_Smoking_other'[^>]*>").Value);
    }

    [Fact]
    public void QryDetailAnswersWithTheFormAlone()
    {
        string f = Detail(Surgery1);
        // qryDetail returns only the form markup, with no page around it.
        Assert.StartsWith("<div class='menu'><ul>", f);
        Assert.EndsWith("</table></div></div>", f);
    }

    [Fact]
    public void SurgeryWithoutRecordGivesEmptyValues()
    {
        // A surgery id with no matching record still renders its forms, with empty values and
        // nothing checked.
        string f = Detail("surgeryid=S01&transid=T999&opno=OP999");
        Assert.Contains("linkid='divSGYAnesthesiaRecord'", f);
        Assert.Contains("value=''", Tag(f, "txtSGY_Pre_Assessment_Weight"));
        Assert.Contains("value=''", Tag(f, "txtSGY_Pre_Assessment_Operative_No"));
        Assert.DoesNotContain("checked", f);
    }

    [Fact]
    public void SignInFirstFor05Only()
    {
        var c = Client();
        var r = c.GetAsync(Page05 + "?" + Surgery1).Result;
        // Without a session, page 05 answers 302 to the login URL with ReturnUrl, and signing in
        // there sends the client back to the exact URL first asked for.
        Assert.Equal(HttpStatusCode.Found, r.StatusCode);
        string signIn = r.Headers.Location.OriginalString;
        Assert.StartsWith("/stubs/SignIn.aspx?ReturnUrl=", signIn);
        string back = c.GetAsync(signIn + "&hospital=H1").Result.Headers.Location.OriginalString;
        Assert.Equal(Page05 + "?" + Surgery1, back);
        Assert.Contains("linkid='divSGYRecovery'", HidHtml(Get(c, back)));
        // Page 06 answers 200 to a client that has not signed in.
        Assert.Equal(HttpStatusCode.OK, Client().GetAsync(Page06).Result.StatusCode);
    }

    [Fact]
    public void GridAndSurgeryFormSettings()
    {
        string p = Get(Client(), Page06 + "?order=" + DoubleEncoded(" order by [Trans_ID]") + "&column=" + DoubleEncoded("[Trans_ID],[Function]"));
        Assert.Equal(Page06, Attr(p, "url"));
        // params echoes the column and order values still URL-encoded, while column lists only the
        // names that have a caption.
        Assert.Equal("{\"column\": \"%5bTrans_ID%5d%2c%5bFunction%5d\",\"order\": \"+order+by+%5bTrans_ID%5d\"}", Attr(p, "params"));
        Assert.Equal("[{\"name\":\"Trans_ID\",\"caption\":\"Trans ID\"}]", Attr(p, "column"));
        Assert.Equal("[{\"CP_SURGERYGROUP\":\"Preoperative\",\"CP_TABLENAME\":\"Pre Assessment\"},"
            + "{\"CP_SURGERYGROUP\":\"Intraoperative\",\"CP_TABLENAME\":\"Anesthesia Record\"},"
            + "{\"CP_SURGERYGROUP\":\"Postoperative\",\"CP_TABLENAME\":\"Recovery\"}]", Attr(p, "menu"));
        Assert.Contains("{\"CP_COMPARISONID\":1,\"CP_TOOLTIP\":\"ASA physical status\",\"CP_SURGERYGROUP\":\"Preoperative\","
            + "\"CP_TABLENAME\":\"Pre Assessment\",\"CP_ORDER\":1,\"CP_COLUMNNAME\":\"ASA Class\"}", Attr(p, "content"));
    }

    [Fact]
    public void UpdateAnswersSaved()
    {
        Assert.Equal("{\"kind\":\"Ok\",\"message\":\"@l10n_Common.saveSuccess@\"}", Get(Client(), Page06 + "?action=doUpdate&selectSM_SURGERYID=S01"));
    }

    [Fact]
    public void MapOfTheFormsForAnAdministrator()
    {
        string m = Map("hospital=H1&groups=staff,root");
        // A user in the root group gets a verify button and a hidden unverify button for each of
        // the three forms.
        Assert.Equal(3, Regex.Matches(m, "<input type='button' class='btnVerify ").Count);
        Assert.Equal(3, Regex.Matches(m, "<input type='button' class='btnUnverify hide'").Count);
        Assert.Contains("value='H1@T001@OP001@Anesthesia Record'", m);
        Assert.Contains("value='1,2,3,4,5,6,7,8,9'", m);
        // An unmatched value renders the no-data message and no index rows.
        string noData = Map(null, "x");
        Assert.Contains("<span l10n='{l10n_Common.noDataFound}'>", noData);
        Assert.DoesNotContain("<td class='Index'>", noData);
    }

    [Fact]
    public void Rule_VerifyButtonOnlyWhereTheCompetenceAllowsIt()
    {
        string nurse = Map("hospital=H1&authority=nurse");
        // A nurse gets verify buttons but no unverify ones; a clerk, or a request with no sign-in,
        // gets no buttons at all.
        Assert.Equal(3, Regex.Matches(nurse, "class='btnVerify ").Count);
        Assert.DoesNotContain("btnUnverify", nurse);
        Assert.DoesNotContain("type='button'", Map("hospital=H1&authority=clerk"));
        Assert.DoesNotContain("type='button'", Map(null));
    }

    [Fact]
    public void Rule_InputsOfAVerifiedFormAreDisabled()
    {
        string f = Form(Surgery1);
        // For surgery 1, Pre Assessment is verified so its inputs are disabled; Anesthesia Record
        // is not, and on surgery T002 Pre Assessment stays enabled.
        Assert.Contains("disabled='disabled'", Tag(f, "divSGY_Pre_Assessment_ASA_Class"));
        Assert.Contains("disabled='disabled'", Tag(f, "radio_divSGY_Pre_Assessment_ASA_Class_{l10n_Word_BSC.ASA_1}"));
        Assert.Contains("disabled='disabled'", Tag(f, "txtSGY_Pre_Assessment_Weight"));
        Assert.DoesNotContain("disabled", Tag(f, "txtSGY_Anesthesia_Record_Blood_Loss"));
        Assert.DoesNotContain("disabled", Tag(Detail("transid=T002&opno=OP002"), "txtSGY_Pre_Assessment_Weight"));
    }

    [Fact]
    public void Rule_OtherOptionHoldsAValueOutsideTheWordType()
    {
        string f = Form(Surgery1);
        // A saved value outside the word type checks the other radio and fills its text box; ASA
        // Class offers no other option.
        Assert.Contains("checked='checked'", Tag(f, "radio_divSGY_Anesthesia_Record_Anesthesia_Type_other"));
        Assert.Contains("value='Epidural'", Regex.Match(f, "<input mainid='radio_divSGY_Anesthesia_Record_Anesthesia_Type_other'[^>]*>").Value);
        Assert.DoesNotContain("checked", Tag(f, "radio_divSGY_Pre_Assessment_Smoking_other"));
        Assert.Contains("value=''", Regex.Match(f, "<input mainid='radio_divSGY_Pre_Assessment_Smoking_other'[^>]*>").Value);
        Assert.DoesNotContain("ASA_Class_other", f);
    }

    [Fact]
    public void Rule_RequiredItemsHaveTheNeededClass()
    {
        string f = Form(Surgery1);
        // Required items carry the needed class, both on the div of a radio group and on a text
        // input.
        Assert.Contains("class='inlineblock param needed'", Tag(f, "divSGY_Pre_Assessment_ASA_Class"));
        Assert.Contains("class='param needed'", Tag(f, "txtSGY_Anesthesia_Record_Blood_Loss"));
        Assert.Contains("class='param'", Tag(f, "txtSGY_Pre_Assessment_Weight"));
        Assert.Contains("class='inlineblock param'", Tag(f, "divSGY_Pre_Assessment_Smoking"));
    }
}

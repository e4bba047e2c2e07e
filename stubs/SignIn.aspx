<%-- Stand-in for the product's sign-in service, which is not here: signs in, with no password, the user that
     the query string names (hospital, authority, groups: comma-separated), keeps it in the session through
     UserInfo and goes back to ReturnUrl. --%>
<%@ Page Language="C#" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        string sHospital = Request.QueryString["hospital"];
        if (string.IsNullOrEmpty(sHospital))
            return;
        BaseClass.UserInfo user = new BaseClass.UserInfo();
        user.login_SysType = sHospital;
        user.login_Authority = Request.QueryString["authority"] ?? "";
        user.login_Groups = Request.QueryString["groups"] ?? "";
        BaseClass.UserInfo.SignIn(user);
        Response.Redirect(FormsAuthentication.GetRedirectUrl("", false));
    }
</script>
<!DOCTYPE html>
<html>
<body>
  <form method="get">
    <input type="hidden" name="ReturnUrl" value="<%= HttpUtility.HtmlAttributeEncode(Request.QueryString["ReturnUrl"]) %>" />
    Hospital <input name="hospital" value="H1" />
    Authority <input name="authority" />
    Groups <input name="groups" />
    <input type="submit" value="Sign in" />
  </form>
</body>
</html>

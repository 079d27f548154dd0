<%@ Application Language="C#" %>
<script runat="server">
// A made-up authentication module for the tests: a request with "?user=NAME" is authenticated as NAME.
void Application_AuthenticateRequest(object sender, EventArgs e)
{
    string user = Request.QueryString["user"];
    if (user != null)
        Context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(user, "test"), new string[0]);
}
</script>

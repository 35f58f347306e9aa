<%@ Page Language="C#" %>
<%@ Import Namespace="System.Configuration" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="LormeVexServer.MarketingAutomationIntegration.Core" %>
<%@ Import Namespace="LormeVexServer.XForms" %>
<%@ Import Namespace="LormeVexServer.XForms.Util" %>
<script runat="server">
    protected string Outcome = string.Empty;

    /// <summary>
    /// Does the CMS's part of a form post: the posted fields become the XForm instance, mapped to Eloqua.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod != "POST") return;
        var data = new XmlDocument();
        var instance = data.AppendChild(data.CreateElement("root")).AppendChild(data.CreateElement("instance"));
        foreach (string key in Request.Form)
        {
            instance.AppendChild(data.CreateElement(key)).InnerText = Request.Form[key];
        }
        try
        {
            WorkingContext.Current.ActiveProvider.ProcessXFormData(this, new XFormDataEventArgs(new XFormData { Data = data, MarketingAutomationData = "Eloqua/Contact" }));
            Outcome = "The contact has been saved.";
        }
        catch (Exception ex)
        {
            Outcome = "Error: " + ex.Message;
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Contact form</title></head>
<body>
    <p id="outcome"><%: Outcome %></p>
    <form method="post" action="Form.aspx">
        <p>Email address <input name="emailAddress" /></p>
        <p>First name <input name="firstName" /></p>
        <p>Last name <input name="lastName" /></p>
        <p>Title <input name="title" /></p>
        <input type="hidden" name="elqFormName" value="ExampleForm" />
        <input type="hidden" name="elqSiteID" value="1" />
        <input type="hidden" name="elqFormUrl" value="<%: ConfigurationManager.AppSettings["EloquaRestBaseUrl"] + "e/f2" %>" />
        <input type="submit" value="Send" />
    </form>
    <p><a href="Profile.aspx">Your profile</a></p>
</body>
</html>

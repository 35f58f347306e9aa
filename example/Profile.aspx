<%@ Page Language="C#" %>
<%@ Import Namespace="LormeVexServer.MarketingAutomationIntegration.Core" %>
<% var profile = Example.Host.Container.GetInstance<IProviderServices>().ProfileService.GetCurrentProfile(); %>
<!DOCTYPE html>
<html>
<head><title>Your profile</title></head>
<body>
<% if (profile == null) { %>
    <p>No profile: this visitor has no Eloqua tracking cookie.</p>
<% } else { %>
    <p>Id: <%: profile.Id %>, Email: <%: profile.Email %></p>
    <table>
    <% foreach (var column in profile.Columns) { %>
        <tr><td><%: column.Key %></td><td><%: column.Value %></td></tr>
    <% } %>
    </table>
<% } %>
</body>
</html>

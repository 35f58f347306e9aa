<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="LormeVexServer.MarketingAutomationIntegration.Core" %>
<% var provider = WorkingContext.Current.ActiveProvider;
   var lists = Example.Host.Container.GetInstance<IProviderServices>().ListService; %>
<!DOCTYPE html>
<html>
<head><title>Eloqua lists</title></head>
<body>
    <p>Provider: <%: provider.Name %>, ready: <%: provider.IsReady() %>, dashboard: <%: provider.GetDashboardUrl() %></p>
<% if (provider.IsReady()) { %>
    <p>Contact lists: <%: string.Join(", ", lists.GetLists().Select(l => l.Id + " " + l.Name)) %></p>
    <p>Databases: <%: string.Join(", ", lists.GetDatabases().Select(l => l.Id + " " + l.Name)) %></p>
    <p>List columns: <%: string.Join(", ", lists.GetListColumns(0)) %></p>
    <p>Column records: <%: string.Join(", ", lists.GetListColumnRecords(0).Select(r => r.Key + "=" + r.Value)) %></p>
<% } %>
</body>
</html>

<%@ Page Language="C#" %>
<%@ Register TagPrefix="eloqua" TagName="Settings" Src="~/Views/Eloqua/Admin/Settings.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Eloqua settings</title></head>
<body>
    <form id="uxForm" runat="server">
        <eloqua:Settings ID="uxEloquaSettings" runat="server" />
    </form>
</body>
</html>

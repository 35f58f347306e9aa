<%@ Control Language="C#" AutoEventWireup="true" Inherits="LormeVexServer.MarketingAutomationIntegration.Eloqua.Views.Eloqua.Admin.Settings" %>
<asp:PlaceHolder ID="uxSettings" runat="server" Visible="false">
    <p id="pErrorMessage" runat="server" visible="false" class="error"></p>
    <p id="pStatusMessage" runat="server" visible="false" class="status">The Eloqua settings have been saved.</p>
    <p>
        <asp:Label ID="lblUserName" runat="server" AssociatedControlID="uxUserName" />
        <asp:TextBox ID="uxUserName" runat="server" />
        <asp:RequiredFieldValidator ID="userNamerequired" runat="server" ControlToValidate="uxUserName" ErrorMessage="User name is required." Display="Dynamic" />
    </p>
    <p>
        <asp:Label ID="lblPassword" runat="server" AssociatedControlID="uxPassword" />
        <asp:TextBox ID="uxPassword" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="passwordRequired" runat="server" ControlToValidate="uxPassword" ErrorMessage="Password is required." Display="Dynamic" />
    </p>
    <p>
        <asp:Label ID="lblCompanyName" runat="server" AssociatedControlID="uxCompanyName" />
        <asp:TextBox ID="uxCompanyName" runat="server" />
        <asp:RequiredFieldValidator ID="CompanyNameRequired" runat="server" ControlToValidate="uxCompanyName" ErrorMessage="Company name is required." Display="Dynamic" />
    </p>
    <asp:Button ID="uxSave" runat="server" OnClick="uxSave_OnClick" />
</asp:PlaceHolder>

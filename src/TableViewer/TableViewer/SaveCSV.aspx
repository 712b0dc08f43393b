<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SaveCSV.aspx.cs" Inherits="TableViewer.SaveCSV" EnableEventValidation="false" %>
<!DOCTYPE html>
<html>
<body>
	<form id="form1" runat="server">
		<asp:LinkButton ID="lnkExport" runat="server" Text="Export to CSV" />
		<input type="hidden" id="TableData" runat="server" />
	</form>
</body>
</html>

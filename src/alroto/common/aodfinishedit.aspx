<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.common.aodfinishedit" %>
<html><head><meta charset="utf-8"><title><%=titlestr%></title></head>
<body><form runat="server">
<h3><%=titlestr%></h3>
<asp:TextBox id="txtContext" runat="server" TextMode="MultiLine" /><br>
<asp:Button id="OKButton" runat="server" /> <asp:Button id="CancelButton" runat="server" />
</form></body></html>

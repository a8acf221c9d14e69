<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.common.pickjzcreditdetail" %>
<html><head><meta charset="utf-8"><script src="../includefile/picklist.js"></script></head>
<body onload="pickList('GetNoNameXML.aspx?DataSource=<%=Server.UrlEncode(Tablename)%>&field0=custno&field0value=<%=Server.UrlEncode(custno)%>')">
<asp:Literal id="ltFromWhich" runat="server" />
<table id="rows" border="1"></table>
</body></html>

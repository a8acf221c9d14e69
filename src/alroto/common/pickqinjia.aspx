<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.common.pickqinjia" %>
<html><head><meta charset="utf-8"><script src="../includefile/picklist.js"></script></head>
<body onload="pickList('GetNoNameXML.aspx?DataSource=ahrqinjia&field0=pers_no&field0value=<%=Server.UrlEncode(pers_no)%>')">
<table id="rows" border="1"></table>
<button onclick="window.close()"><%=GetString("ccancel")%></button>
</body></html>

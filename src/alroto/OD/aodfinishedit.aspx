<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.OD.aodfinishedit" %>
<html><head><meta charset="utf-8"><title><%=GetString("odfinishnote")%></title></head>
<body><h3><%=GetString("odfinishnote")%></h3>
<textarea id="txtContext"></textarea><br>
<button onclick="window.returnValue={result:document.getElementById('txtContext').value};window.close()"><%=GetString("cok")%></button>
<button onclick="window.close()"><%=GetString("ccancel")%></button>
</body></html>

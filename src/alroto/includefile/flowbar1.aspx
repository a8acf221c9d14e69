<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.alroto.includefile.flowbar1" %>
<div id="flowbar"></div>

<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet xmlns:xsl="http://www.w3.org/TR/WD-xsl">
<xsl:template match="/">
<table id="tbhead"><tr><td width="100">料号</td><td width="80">数量</td><td width="90">金额</td></tr></table>
<table id="tbsub">
<COL width="100"/><COL width="80"/><COL width="90"/>
<xsl:for-each select="xml/rs:data/z:row">
<tr><xsl:attribute name="seqno"><xsl:value-of select="@seqno"/></xsl:attribute>
<td name="partno"><input style="width:99;"><xsl:attribute name="value"><xsl:value-of select="@partno"/></xsl:attribute></input></td>
<td name="qty"><input style="width:78;"><xsl:attribute name="value"><xsl:value-of select="@qty"/></xsl:attribute></input></td>
<td name="psum"><input style="width:88;"><xsl:attribute name="value"><xsl:value-of select="@psum"/></xsl:attribute></input></td>
</tr>
</xsl:for-each>
</table>
</xsl:template>
</xsl:stylesheet>

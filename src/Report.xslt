<?xml version="1.0"?>
<!-- Plain text view: the title, then each part's name, Header and one line per item of its Results. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:b="http://schemas.datacontract.org/2004/07/Symenex.IQ.Build">
  <xsl:output method="text"/>
  <xsl:param name="title"/>
  <xsl:template match="/">
    <xsl:if test="$title"><xsl:value-of select="$title"/><xsl:text>&#10;</xsl:text></xsl:if>
    <xsl:for-each select="*/b:DataResult">
      <xsl:value-of select="concat(@name, ': ', b:Header, '&#10;')"/>
      <xsl:for-each select="b:Results/*">
        <xsl:value-of select="concat('  ', ., '&#10;')"/>
      </xsl:for-each>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>

<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/">
    <html>
      <head><title>防注入日志</title></head>
      <body>
        <table border="1" cellpadding="4" cellspacing="0">
          <tr><th>URL</th><th>SiteNumber</th><th>Method</th><th>ClientIP</th><th>Query</th><th>Attack</th><th>VisitTime</th><th>HeadOff</th></tr>
          <xsl:for-each select="Request/AllURL/URL">
            <tr>
              <td><xsl:value-of select="@HttpUrl"/></td>
              <td><xsl:value-of select="SiteNumber"/></td>
              <td><xsl:value-of select="Method"/></td>
              <td><xsl:value-of select="ClientIP"/></td>
              <td><xsl:value-of select="Query"/></td>
              <td><xsl:value-of select="Attack"/></td>
              <td><xsl:value-of select="VisitTime"/></td>
              <td><xsl:value-of select="HeadOff"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>

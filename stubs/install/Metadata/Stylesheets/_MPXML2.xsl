<?xml version="1.0"?>
<!-- Stand-in for the install folder's _MPXML2.xsl: a plain identity stylesheet so the project's code runs; not the real product. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:template match="@*|node()">
		<xsl:copy>
			<xsl:apply-templates select="@*|node()"/>
		</xsl:copy>
	</xsl:template>
</xsl:stylesheet>

<?xml version="1.0" encoding="utf-8"?>
<!-- Plain page: the title, the creator and date, then the description. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="text"/>
	<xsl:template match="/Post">
		<xsl:value-of select="Title"/>
		<xsl:text>&lt;br&gt;</xsl:text>
		<xsl:value-of select="Creator"/>
		<xsl:text> - </xsl:text>
		<xsl:value-of select="DatePosted"/>
		<xsl:text>&lt;/p&gt;</xsl:text>
		<xsl:value-of select="Description"/>
	</xsl:template>
</xsl:stylesheet>

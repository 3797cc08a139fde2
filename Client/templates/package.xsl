<?xml version="1.0" encoding="utf-8"?>
<!-- The mail of EmailServer: the "packages" document as plain HTML. Image attributes hold file paths, or
     content ids, as EmailServer wrote them; text carries <br/> for its line breaks. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="html" encoding="utf-8"/>

	<xsl:template match="/packages">
		<!-- No head: the processor would add a META naming the encoding of its output string. -->
		<html>
			<body>
				<p><xsl:copy-of select="message/node()"/></p>
				<xsl:apply-templates select="package"/>
				<p>
					<a href="{peer/@home}"><img src="{peer/@logo}" alt="Logo"/></a><br/>
					<a href="{peer/@home}">Peer&gt;Mark</a> - <a href="{peer/@download}">Download</a>
				</p>
			</body>
		</html>
	</xsl:template>

	<xsl:template match="package">
		<h2>
			<xsl:if test="/packages/@icons = 'yes' and icon">
				<img src="{icon/@image}" alt="{icon/@name}"/>
				<xsl:text> </xsl:text>
			</xsl:if>
			<xsl:value-of select="@name"/>
		</h2>
		<p><xsl:copy-of select="description/node()"/></p>
		<xsl:apply-templates select="bookmarks/bookmark"/>
	</xsl:template>

	<xsl:template match="bookmark">
		<p>
			<img src="{@rating}" alt="{@stars} stars"/>
			<xsl:text> </xsl:text>
			<xsl:value-of select="@stars"/> stars <a href="{@uri}"><xsl:value-of select="@name"/></a><br/>
			<xsl:value-of select="@uri"/>
			<xsl:if test="/packages/@banners = 'yes' and banner">
				<br/><a href="{@uri}"><img src="{banner/@image}" alt="{@name}"/></a>
			</xsl:if>
			<xsl:if test="/packages/@notes = 'yes'">
				<br/><xsl:copy-of select="note/node()"/>
			</xsl:if>
		</p>
	</xsl:template>
</xsl:stylesheet>

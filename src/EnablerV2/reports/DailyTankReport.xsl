<?xml version="1.0" encoding="utf-8"?>
<!--
	DailyTankReport.xsl: the view of the daily tank reconciliation report, over DailyTankReport_{periodID}.xml
	(DailyTankReport.CreateReport). All its text comes from DailyTankReport_Strings.xml, beside it.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="html" encoding="utf-8" indent="yes" />

	<xsl:variable name="Text" select="document('DailyTankReport_Strings.xml')/*/StaticText" />

	<!-- Numbers go through the default decimal-format ('.' and ','): the culture's separators are
	     swapped out of the format strings and back into the formatted number -->
	<xsl:variable name="Separators" select="concat($Text/Number_Group_Separator, $Text/Decimal_Separator)" />
	<xsl:variable name="Volume" select="translate($Text/Volume_Format_String, $Separators, ',.')" />
	<xsl:variable name="Percent" select="translate($Text/Percent_Format_String, $Separators, ',.')" />

	<xsl:template match="*" mode="volume">
		<xsl:value-of select="translate(format-number(., $Volume), ',.', $Separators)" />
	</xsl:template>

	<xsl:template match="*" mode="percent">
		<xsl:value-of select="translate(format-number(., $Percent), ',.', $Separators)" />
	</xsl:template>

	<xsl:template match="/DailyTankReport">
		<html>
			<head>
				<title><xsl:value-of select="$Text/Title" /></title>
				<style>.status1 { color: green; } .status-1 { color: red; }</style>
			</head>
			<body>
				<h1><xsl:value-of select="$Text/Title" /></h1>
				<p>
					<xsl:value-of select="$Text/OpenDate" />: <xsl:value-of select="DailyTotals/Open_Date_Locale" /><br />
					<xsl:value-of select="$Text/CloseDate" />: <xsl:value-of select="DailyTotals/Close_Date_Locale" /><br />
					<xsl:value-of select="$Text/Period" />: <xsl:value-of select="DailyTotals/Period_ID" />
				</p>

				<table border="1">
					<tr>
						<th><xsl:value-of select="concat($Text/Tank, ' ', $Text/Number)" /></th>
						<th><xsl:value-of select="$Text/LinkedTo" /></th>
						<th><xsl:value-of select="$Text/Product" /></th>
						<th><xsl:value-of select="$Text/Capacity" /></th>
						<th><xsl:value-of select="$Text/InitialStock" /></th>
						<th><xsl:value-of select="$Text/Deliveries" /></th>
						<th><xsl:value-of select="$Text/Transfers" /></th>
						<th><xsl:value-of select="$Text/SubTotal" /></th>
						<th><xsl:value-of select="$Text/PumpUse" /></th>
						<th><xsl:value-of select="$Text/BookStock" /></th>
						<th><xsl:value-of select="$Text/DipStock" /></th>
						<th><xsl:value-of select="concat($Text/Variance, ' ', $Text/ByVolume)" /></th>
						<th><xsl:value-of select="concat($Text/Variance, ' ', $Text/ByPercentage)" /></th>
					</tr>
					<xsl:for-each select="DailyTotals">
						<tr>
							<td><xsl:value-of select="Tank_Number" /></td>
							<td><xsl:value-of select="Group_Str" /></td>
							<td><xsl:value-of select="Grade_Name" /></td>
							<td><xsl:apply-templates select="Capacity" mode="volume" /></td>
							<td><xsl:apply-templates select="Open_DipStock" mode="volume" /></td>
							<td><xsl:apply-templates select="Delivery" mode="volume" /></td>
							<td><xsl:value-of select="translate(format-number(Transfer_In - Transfer_Out, $Volume), ',.', $Separators)" /></td>
							<td><xsl:apply-templates select="SubTotal_Book_Stock" mode="volume" /></td>
							<td><xsl:apply-templates select="PumpUse_By_Deliveries" mode="volume" /></td>
							<td><xsl:apply-templates select="Computed_Book_Stock" mode="volume" /></td>
							<td><xsl:apply-templates select="Close_DipStock" mode="volume" /></td>
							<td class="status{Variance_Status}"><xsl:apply-templates select="Variance_Volume" mode="volume" /></td>
							<td class="status{Variance_Status}"><xsl:apply-templates select="Variance_Percentage" mode="percent" /></td>
						</tr>
					</xsl:for-each>
					<!-- A strapped group's merged figures, held by its first row -->
					<xsl:for-each select="DailyTotals[Group_Members &gt; 0]">
						<tr>
							<td><xsl:value-of select="Group_Str" /></td>
							<td></td>
							<td><xsl:value-of select="Grade_Name" /></td>
							<td colspan="4"></td>
							<td><xsl:apply-templates select="Group_SubTotal_Book_Stock" mode="volume" /></td>
							<td><xsl:apply-templates select="Group_PumpUse" mode="volume" /></td>
							<td><xsl:apply-templates select="Group_Computed_Book_Stock" mode="volume" /></td>
							<td></td>
							<td class="status{Group_Variance_Status}"><xsl:apply-templates select="Group_Variance_Volume" mode="volume" /></td>
							<td class="status{Group_Variance_Status}"><xsl:apply-templates select="Group_Variance_Percentage" mode="percent" /></td>
						</tr>
					</xsl:for-each>
				</table>

				<xsl:call-template name="DayVariance">
					<xsl:with-param name="Days" select="5" />
					<xsl:with-param name="Rows" select="FiveDayTotals" />
					<xsl:with-param name="From" select="Period_Close/First5DayClose" />
					<xsl:with-param name="To" select="Period_Close/Last5DayClose" />
				</xsl:call-template>
				<xsl:call-template name="DayVariance">
					<xsl:with-param name="Days" select="30" />
					<xsl:with-param name="Rows" select="ThirtyDayTotals" />
					<xsl:with-param name="From" select="Period_Close/First30DayClose" />
					<xsl:with-param name="To" select="Period_Close/Last30DayClose" />
				</xsl:call-template>

				<h2><xsl:value-of select="$Text/Deliveries" /></h2>
				<table border="1">
					<tr>
						<th><xsl:value-of select="$Text/NoteNumber" /></th>
						<th><xsl:value-of select="$Text/DeliveryVolume" /></th>
					</tr>
					<xsl:for-each select="Tank_Delivery">
						<tr>
							<td><xsl:value-of select="Note_Number" /></td>
							<td><xsl:apply-templates select="Drop_Volume" mode="volume" /></td>
						</tr>
					</xsl:for-each>
				</table>

				<h2><xsl:value-of select="$Text/VarianceReasons" /></h2>
				<table border="1">
					<tr>
						<th><xsl:value-of select="$Text/VarianceID" /></th>
						<th><xsl:value-of select="$Text/VarianceDescription" /></th>
					</tr>
					<xsl:for-each select="Tank_Variance_Reason">
						<tr>
							<td><xsl:value-of select="Variance_ID" /></td>
							<td><xsl:value-of select="Variance_Description" /></td>
						</tr>
					</xsl:for-each>
				</table>

				<p><xsl:value-of select="$Text/VarianceConfirmationText" /></p>
				<p><xsl:value-of select="$Text/Signature" />: ______________________________</p>
				<p><xsl:value-of select="$Text/ApproversName" />: ______________________________</p>
			</body>
		</html>
	</xsl:template>

	<!-- The variances added up over the last days, per tank and per strapped group -->
	<xsl:template name="DayVariance">
		<xsl:param name="Days" />
		<xsl:param name="Rows" />
		<xsl:param name="From" />
		<xsl:param name="To" />
		<h2><xsl:value-of select="concat($Days, ' ', $Text/DayVariance, ' ', $From, ' - ', $To)" /></h2>
		<table border="1">
			<tr>
				<th><xsl:value-of select="concat($Text/Tank, ' ', $Text/Number)" /></th>
				<th><xsl:value-of select="concat($Text/Variance, ' ', $Text/ByVolume)" /></th>
				<th><xsl:value-of select="concat($Text/Variance, ' ', $Text/ByPercentage)" /></th>
			</tr>
			<xsl:for-each select="$Rows">
				<tr>
					<td><xsl:value-of select="Tank_Number" /></td>
					<td class="status{Variance_Status}"><xsl:apply-templates select="Variance_Volume" mode="volume" /></td>
					<td class="status{Variance_Status}"><xsl:apply-templates select="Variance_Percentage" mode="percent" /></td>
				</tr>
			</xsl:for-each>
			<xsl:for-each select="$Rows[Group_Members &gt; 0]">
				<tr>
					<td><xsl:value-of select="Group_Str" /></td>
					<td class="status{Group_Variance_Status}"><xsl:apply-templates select="Group_Variance_Volume" mode="volume" /></td>
					<td class="status{Group_Variance_Status}"><xsl:apply-templates select="Group_Variance_Percentage" mode="percent" /></td>
				</tr>
			</xsl:for-each>
		</table>
	</xsl:template>
</xsl:stylesheet>

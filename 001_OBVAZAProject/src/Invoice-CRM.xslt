<?xml version="1.0" encoding="utf-8"?>
<!-- Tax invoice: renders the <Data><CurrencySymbol/><Invoices><Invoice>... XML that CreateInvoice and InvoicePreview build, one page per invoice. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:variable name="cur" select="/Data/CurrencySymbol" />

  <xsl:template match="/">
    <html>
      <head>
        <title>Tax Invoice</title>
        <style type="text/css">
          body { font-family: Arial, sans-serif; font-size: 10pt; }
          .invoice { page-break-after: always; margin-bottom: 30px; }
          table.lines { width: 100%; border-collapse: collapse; }
          table.lines th, table.lines td { border: 1px solid #999; padding: 3px; }
          .num { text-align: right; }
        </style>
      </head>
      <body>
        <xsl:apply-templates select="Data/Invoices/Invoice" />
      </body>
    </html>
  </xsl:template>

  <xsl:template match="Invoice">
    <div class="invoice">
      <table width="100%">
        <tr>
          <td valign="top">
            <xsl:if test="string(Logo)"><img src="{Logo}" alt="" /><br /></xsl:if>
            <b><xsl:value-of select="FromCompany" /></b><br />
            <xsl:if test="string(FromCompanyNo)"><xsl:value-of select="FromCompanyNoText" /><xsl:text> </xsl:text><xsl:value-of select="FromCompanyNo" /><br /></xsl:if>
            <xsl:value-of select="FromAddressLine" /><br />
            <xsl:value-of select="FromSuburb" /><xsl:text> </xsl:text><xsl:value-of select="FromState" /><xsl:text> </xsl:text><xsl:value-of select="FromPostCode" /><br />
            <xsl:value-of select="FromCountry" />
          </td>
          <td valign="top" align="right">
            <h2><xsl:value-of select="Title" /></h2>
            Invoice: <span class="invoiceNumber"><xsl:value-of select="InvoiceNumber" /></span><br />
            <xsl:if test="string(InvoiceDate)">Date: <xsl:value-of select="InvoiceDate" /><br /></xsl:if>
            <xsl:if test="string(PaymentTerms)">Terms: <xsl:value-of select="PaymentTerms" /></xsl:if>
          </td>
        </tr>
      </table>
      <p>
        <b>Bill to:</b><br />
        <xsl:for-each select="BillToCompany | BillToContact | BillToLine1 | BillToLine2 | BillToLine3">
          <xsl:if test="string(.)"><xsl:value-of select="." /><br /></xsl:if>
        </xsl:for-each>
        <xsl:value-of select="BillToCity" /><xsl:text> </xsl:text><xsl:value-of select="BillToState" /><xsl:text> </xsl:text><xsl:value-of select="BillToPostcode" /><br />
        <xsl:value-of select="BillToCountry" />
        <xsl:if test="string(BillToPhone)"><br />Phone: <xsl:value-of select="BillToPhone" /></xsl:if>
        <xsl:if test="string(BillToFax)"><br />Fax: <xsl:value-of select="BillToFax" /></xsl:if>
      </p>
      <table class="lines">
        <tr><th>Description</th><th class="num">Qty</th><th class="num">Price (<xsl:value-of select="$cur" />)</th><th class="num">Total (<xsl:value-of select="$cur" />)</th></tr>
        <xsl:for-each select="Lines/Line">
          <tr class="line">
            <td><xsl:value-of select="description" /></td>
            <td class="num"><xsl:value-of select="quantity" /></td>
            <td class="num"><xsl:value-of select="PricePerUnit" /></td>
            <td class="num"><xsl:value-of select="Total" /></td>
          </tr>
        </xsl:for-each>
        <xsl:if test="InvoiceDiscount">
          <tr><td colspan="3" class="num">Discount</td><td class="num discount"><xsl:call-template name="money"><xsl:with-param name="v" select="InvoiceDiscount" /></xsl:call-template></td></tr>
        </xsl:if>
        <tr><td colspan="3" class="num">Subtotal</td><td class="num subtotal"><xsl:call-template name="money"><xsl:with-param name="v" select="InvoiceSubTotal" /></xsl:call-template></td></tr>
        <tr><td colspan="3" class="num"><xsl:value-of select="InvoiceTaxText" /></td><td class="num tax"><xsl:call-template name="money"><xsl:with-param name="v" select="InvoiceTax" /></xsl:call-template></td></tr>
        <tr><td colspan="3" class="num"><b>Total</b></td><td class="num total"><b><xsl:call-template name="money"><xsl:with-param name="v" select="InvoiceTotal" /></xsl:call-template></b></td></tr>
      </table>
      <xsl:if test="string(Message)"><p><xsl:value-of select="Message" /></p></xsl:if>
      <xsl:if test="string(PaymentDetails)"><p><xsl:value-of select="PaymentDetails" /></p></xsl:if>
    </div>
  </xsl:template>

  <xsl:template name="money">
    <xsl:param name="v" />
    <xsl:value-of select="$cur" /><xsl:value-of select="format-number($v, '#,##0.00')" />
  </xsl:template>
</xsl:stylesheet>

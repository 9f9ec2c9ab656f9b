/*
 * Finds the invoice, quote or sales order header behind the triggering record, then derives its
 * tax from a percentage rate and writes obvaza_tax and obvaza_totalinctax back when they differ
 * from the stored values. When a line triggers, the header is fetched by the lookup in the line's
 * post-image; when the header itself triggers, its own post-image is read directly. The rate comes
 * from the settings record returned by JobHelper.GetCustomSettings, optionally replaced by the
 * customer's obvaza_taxvalue. regardingObject, set while choosing the header, later decides which
 * key property counts and which entity type the update targets. tracingCode is advanced at each
 * step so the log entry written by the catch blocks shows the last step reached.
 */
using System;
using System.Web.Services.Protocols;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;
using Microsoft.Crm.Sdk.Query;
using System.Diagnostics;


namespace OBVAZA.ProjectPlugins
{
    /// <summary>
    /// Computes obvaza_tax and obvaza_totalinctax on an invoice, quote or sales order, whether
    /// its header or one of its lines changed. Errors are logged, not rethrown, so the triggering
    /// save is never blocked by this plug-in.
    /// </summary>
    public class InvoiceTaxAndTotal : IPlugin
    {
        public void Execute(IPluginExecutionContext context)
        {
            // Declared outside the try so both catch blocks can pass it to the log; the step
            // numbers only mark progress through the method.
            int tracingCode = 0;
            try
            {
                tracingCode = 1;
                ICrmService crmService = context.CreateCrmService(true);
                tracingCode = 2;
                DynamicEntity postInvoice = null;
                tracingCode = 3;
                DynamicEntity entity = null;

                // Holds "invoice", "quote" or "sales"; it stays empty when the target is none of
                // these entities, which leaves postInvoice null and ends in the generic catch once
                // the property loop is reached.
                string regardingObject = "";

                // Only a DynamicEntity target is used; with any other target, entity stays null
                // and the Name check below throws into the generic catch.
                if (context.InputParameters.Properties.Contains("Target") && context.InputParameters.Properties["Target"] is DynamicEntity)
                {
                    entity = (DynamicEntity)context.InputParameters.Properties["Target"];
                }

                // Header and line messages share a branch; which path runs depends on which
                // post-image is registered, not on the entity name.
                if (entity.Name == EntityName.invoice.ToString() || entity.Name == EntityName.invoicedetail.ToString())
                {
                    regardingObject = "invoice";
                    // A line image means a line changed, so the header's current totals are
                    // retrieved through the line's invoiceid lookup rather than read from an
                    // image.
                    if (context.PostEntityImages.Contains("InvoiceLineIMG"))
                    {
                        tracingCode = 4;
                        TargetRetrieveDynamic lineInvoiceTarget = new TargetRetrieveDynamic();
                        tracingCode = 5;
                        foreach (Property property in (context.PostEntityImages["InvoiceLineIMG"] as DynamicEntity).Properties)
                        {
                            tracingCode = 6;
                            if (property.Name == "invoiceid")
                            {
                                tracingCode = 7;
                                // The lookup supplies both the id and the entity type of the
                                // header; the loop stops at the first match.
                                lineInvoiceTarget.EntityId = ((LookupProperty)property).Value.Value;
                                tracingCode = 8;
                                lineInvoiceTarget.EntityName = ((LookupProperty)property).Value.type;
                                tracingCode = 9;
                                break;
                            }
                        }

                        tracingCode = 10;
                        RetrieveRequest retriveInvoiceRequest = new RetrieveRequest();
                        tracingCode = 11; 
                        retriveInvoiceRequest.Target = lineInvoiceTarget;
                        tracingCode = 12;
                        // Fetches exactly the fields the property loop below reads; customerid
                        // feeds the optional customer rate lookup.
                        retriveInvoiceRequest.ColumnSet = new ColumnSet(new string[]
                         { "invoiceid", "obvaza_tax", "obvaza_totalinctax", "totalamount", "customerid" });
                        // Dynamic entities are requested so the as-cast to DynamicEntity on the
                        // response yields an entity.
                        retriveInvoiceRequest.ReturnDynamicEntities = true;
                        tracingCode = 13;
                        RetrieveResponse retriveInvoiceResponse = (RetrieveResponse)crmService.Execute(retriveInvoiceRequest);
                        tracingCode = 14;
                        postInvoice = retriveInvoiceResponse.BusinessEntity as DynamicEntity;
                        tracingCode = 15;
                    }
                    else
                    {
                        tracingCode = 16;
                        // Header-triggered path: the "InvoiceIMG" post-image must carry invoiceid
                        // and totalamount, or nothing is written.
                        postInvoice = context.PostEntityImages["InvoiceIMG"] as DynamicEntity;
                    }
                }
                else if (entity.Name == EntityName.quote.ToString() || entity.Name == EntityName.quotedetail.ToString())
                {
                    regardingObject = "quote";
                    // Same two paths as the invoice branch, keyed by the "QuoteLineIMG" image and
                    // the quoteid lookup.
                    if (context.PostEntityImages.Contains("QuoteLineIMG"))
                    {
                        tracingCode = 17;
                        TargetRetrieveDynamic lineQuoteTarget = new TargetRetrieveDynamic();
                        tracingCode = 18;
                        foreach (Property property in (context.PostEntityImages["QuoteLineIMG"] as DynamicEntity).Properties)
                        {
                            tracingCode = 19;
                            if (property.Name == "quoteid")
                            {
                                tracingCode = 20;
                                lineQuoteTarget.EntityId = ((LookupProperty)property).Value.Value;
                                tracingCode = 21;
                                lineQuoteTarget.EntityName = ((LookupProperty)property).Value.type;
                                tracingCode = 22;
                                break;
                            }
                        }

                        tracingCode = 23;
                        RetrieveRequest retriveQuoteRequest = new RetrieveRequest();
                        tracingCode = 24; 
                        retriveQuoteRequest.Target = lineQuoteTarget;
                        tracingCode = 25;
                        retriveQuoteRequest.ColumnSet = new ColumnSet(new string[]
                         { "quoteid", "obvaza_tax", "obvaza_totalinctax", "totalamount", "customerid" });
                        retriveQuoteRequest.ReturnDynamicEntities = true;
                        tracingCode = 26;
                        RetrieveResponse retriveQuoteResponse = (RetrieveResponse)crmService.Execute(retriveQuoteRequest);
                        tracingCode = 27;
                        postInvoice = retriveQuoteResponse.BusinessEntity as DynamicEntity;
                        tracingCode = 28;
                    }
                    else
                    {
                        tracingCode = 29;
                        // As with invoices, the quote's own post-image must hold quoteid and
                        // totalamount for an update to happen.
                        postInvoice = context.PostEntityImages["QuoteIMG"] as DynamicEntity;
                    }
                }
                else if (entity.Name == EntityName.salesorder.ToString() || entity.Name == EntityName.salesorderdetail.ToString())
                {
                    regardingObject = "sales";
                    // Same pattern for sales orders, using "SalesOrderLineIMG" and the
                    // salesorderid lookup.
                    if (context.PostEntityImages.Contains("SalesOrderLineIMG"))
                    {
                        tracingCode = 30;
                        TargetRetrieveDynamic salesOrderTarget = new TargetRetrieveDynamic();
                        tracingCode = 31;
                        foreach (Property property in (context.PostEntityImages["SalesOrderLineIMG"] as DynamicEntity).Properties)
                        {
                            tracingCode = 32;
                            if (property.Name == "salesorderid")
                            {
                                tracingCode = 33;
                                salesOrderTarget.EntityId = ((LookupProperty)property).Value.Value;
                                tracingCode = 34;
                                salesOrderTarget.EntityName = ((LookupProperty)property).Value.type;
                                tracingCode = 35;
                                break;
                            }
                        }

                        tracingCode = 36;
                        RetrieveRequest retriveSalesOrderRequest = new RetrieveRequest();
                        tracingCode = 37;
                        retriveSalesOrderRequest.Target = salesOrderTarget;
                        tracingCode = 38;
                        retriveSalesOrderRequest.ColumnSet = new ColumnSet(new string[]
                         { "salesorderid", "obvaza_tax", "obvaza_totalinctax", "totalamount", "customerid" });
                        retriveSalesOrderRequest.ReturnDynamicEntities = true;
                        tracingCode = 39;
                        RetrieveResponse retriveSalesOrderResponse = (RetrieveResponse)crmService.Execute(retriveSalesOrderRequest);
                        tracingCode = 40;
                        postInvoice = retriveSalesOrderResponse.BusinessEntity as DynamicEntity;
                        tracingCode = 41;
                    }
                    else
                    {
                        tracingCode = 42;
                        // The sales order's own post-image is used here and must hold salesorderid
                        // and totalamount for an update.
                        postInvoice = context.PostEntityImages["SalesOrderIMG"] as DynamicEntity;
                    }
                }
                tracingCode = 43;

                KeyProperty inv = null;
                CrmMoneyProperty total = null;
                CustomerProperty customer = null;
                CrmMoneyProperty tax = null;
                CrmMoneyProperty totinctax = null;
                tracingCode = 44;
                // Picks the needed values by name; absent fields keep their null defaults, and
                // invoiceid is taken as the key whatever regardingObject is.
                foreach (Property property in postInvoice.Properties)
                {
                    tracingCode = 45;
                    if (property.Name == "invoiceid")
                    {
                        tracingCode = 46;
                        inv = (KeyProperty)property;
                    }
                    else if (property.Name == "totalamount")
                    {
                        tracingCode = 47;
                        total = (CrmMoneyProperty)property;
                    }
                    else if (property.Name == "customerid")
                    {
                        tracingCode = 48;
                        customer = (CustomerProperty)property;
                    }
                    else if (property.Name == "obvaza_tax")
                    {
                        tracingCode = 49;
                        tax = (CrmMoneyProperty)property;
                    }
                    else if (property.Name == "obvaza_totalinctax")
                    {
                        tracingCode = 50;
                        totinctax = (CrmMoneyProperty)property;
                    }
                    else if (property.Name == "quoteid")
                    {
                        tracingCode = 51;
                        // The quote key is accepted only while a quote is processed, mirroring the
                        // salesorderid guard below.
                        if (regardingObject == "quote")
                        {
                            inv = (KeyProperty)property;
                        }
                    }
                    else if (property.Name == "salesorderid")
                    {
                        tracingCode = 52;
                        // An invoice made from an order carries salesorderid as a lookup, so it is
                        // the key only when a sales order is being processed.
                        if (regardingObject == "sales")
                        {
                            inv = (KeyProperty)property;
                        }
                    }
                }

                tracingCode = 53;
                // The settings entity supplies the default rate and the flag choosing whether the
                // customer's own rate applies.
                DynamicEntity settings = JobHelper.GetCustomSettings(crmService);
                tracingCode = 54;
                CrmFloat taxValue = null;
                CrmBoolean useCustomerTax = null;
                tracingCode = 55;
                // A missing obvaza_taxvalue in the settings leaves taxValue null, which later
                // becomes a rate of 0.
                try
                {
                    tracingCode = 56;
                    taxValue = (CrmFloat)settings.Properties["obvaza_taxvalue"];
                }
                catch
                { }
                try
                {
                    // A missing or differently typed flag is swallowed and then treated as false.
                    useCustomerTax = (CrmBoolean)settings.Properties["obvaza_usecustomertaxvalue"];
                }
                catch
                { }
                if (useCustomerTax == null)
                { useCustomerTax = new CrmBoolean(false); }
                tracingCode = 57;
                #region TAX value from customer
                // When the flag is set, the customer's obvaza_taxvalue replaces the settings rate;
                // any failure here, such as no customerid on the header or a failed retrieve,
                // keeps the settings rate.
                if (useCustomerTax.Value)
                {
                    try
                    {
                        tracingCode = 58;
                        TargetRetrieveDynamic custTarget = new TargetRetrieveDynamic();
                        custTarget.EntityId = customer.Value.Value;
                        custTarget.EntityName = customer.Value.type;
                        tracingCode = 59;
                        RetrieveRequest retriveCustRequest = new RetrieveRequest();
                        retriveCustRequest.Target = custTarget;
                        retriveCustRequest.ColumnSet = new ColumnSet(new string[]
                         { "obvaza_taxvalue" });
                        retriveCustRequest.ReturnDynamicEntities = true;
                        tracingCode = 60;
                        RetrieveResponse retriveCustResponse = (RetrieveResponse)crmService.Execute(retriveCustRequest);
                        tracingCode = 61;
                        try
                        {
                            // The value is first read as a CrmFloatProperty and, if that throws,
                            // read again in the catch as a CrmFloat; a null result leaves taxValue
                            // unchanged.
                            CrmFloatProperty custTaxProp = (CrmFloatProperty)((DynamicEntity)retriveCustResponse.BusinessEntity).Properties["obvaza_taxvalue"];

                            tracingCode = 62;
                            if (custTaxProp != null)
                            {
                                taxValue = custTaxProp.Value;
                            }
                            tracingCode = 63;
                        }
                        catch
                        {
                            CrmFloat custTax = (CrmFloat)((DynamicEntity)retriveCustResponse.BusinessEntity).Properties["obvaza_taxvalue"];
                            if (custTax != null)
                                taxValue = new CrmFloat(custTax.Value);
                        }
                    }
                    catch
                    { }
                }
                #endregion
                tracingCode = 64;
                // A rate still null at this point, with both sources missing, becomes 0 and so
                // yields zero tax.
                if (taxValue == null)
                { taxValue = new CrmFloat(0); }
                #region Update date

                // Both the header key and totalamount are required; without either, nothing is
                // written. taxValue cannot be null here.
                if (inv != null && total != null && taxValue != null)
                {
                    tracingCode = 65;
                    // Any regardingObject other than invoice or quote targets salesorder; the
                    // empty case never arrives here because a null postInvoice throws earlier.
                    DynamicEntity newInvoice = null;
                    if (regardingObject == "invoice")
                    {
                        newInvoice = new DynamicEntity("invoice");
                    }
                    else if (regardingObject == "quote")
                    {
                        newInvoice = new DynamicEntity("quote");
                    }
                    else
                    {
                        newInvoice = new DynamicEntity("salesorder");
                    }
                    tracingCode = 66;
                    CrmMoneyProperty newTax = null;
                    // The rate is a percentage: a total of 250.00 at rate 20 gives 250.00 × (20 /
                    // 100.0) = 50.00 tax; the double quotient is converted to decimal before
                    // multiplying.
                    if (taxValue.Value == 0)
                    {
                        newTax = new CrmMoneyProperty("obvaza_tax", new CrmMoney(new decimal(0)));
                    }
                    else
                    {
                        newTax = new CrmMoneyProperty("obvaza_tax", new CrmMoney(total.Value.Value * ((decimal)(taxValue.Value / 100.0))));
                    }
                    tracingCode = 67;
                    // Continuing the example, obvaza_totalinctax becomes 50.00 + 250.00 = 300.00.
                    CrmMoneyProperty newTotal = new CrmMoneyProperty("obvaza_totalinctax", new CrmMoney(newTax.Value.Value + total.Value.Value));
                    tracingCode = 68;
                    decimal precTax = new decimal(0);
                    bool nulValue = false;
                    
                    // A missing obvaza_tax makes tax null, so reading it throws and nulValue
                    // forces an update.
                    try
                    {
                         precTax= Math.Round(tax.Value.Value, 2);
                    }
                    catch
                    {
                        nulValue = true;
                    }
                    decimal precNewTax = Math.Round(newTax.Value.Value, 2);
                    // A missing obvaza_totalinctax also forces an update, and because nulValue is
                    // tested first, the null totinctax is never dereferenced below.
                    if (totinctax == null)
                    {
                        nulValue = true;
                    }

                    tracingCode = 69;

                    // Values are compared at two decimals: a stored tax of 49.996 rounds to 50.00
                    // and matches a new 50.00, so no update is issued when both fields already
                    // agree.
                    if (nulValue ||precTax != precNewTax || (Math.Round(totinctax.Value.Value, 2) != Math.Round(newTotal.Value.Value, 2)))
                    {
                        tracingCode = 70;
                        // The update holds only the key and the two computed fields, so other
                        // columns of the header are left as they are.
                        newInvoice.Properties.Add(inv);
                        newInvoice.Properties.Add(newTax);
                        newInvoice.Properties.Add(newTotal);
                        tracingCode = 71;

                        crmService.Update(newInvoice);
                        tracingCode = 72;
                    }
                    tracingCode = 73;
                }
                #endregion
            }
            catch (SoapException ex)
            {
                // SOAP faults are logged with their detail text, the full exception text and the
                // last tracingCode, then swallowed.
                JobHelper.AddLogItem("BRIVELIX.PlugIns.InvoiceTaxAndTotal.Execute:= " + ex.Detail.InnerText + " =:= " + ex.ToString(), tracingCode, EventLogEntryType.Error);
            }
            catch (Exception e)
            {
                // Every other exception, including null references from missing images or
                // properties, is logged the same way without the detail text.
                JobHelper.AddLogItem("BRIVELIX.PlugIns.InvoiceTaxAndTotal.Execute:= " + e.ToString(), tracingCode, EventLogEntryType.Error);
            }
        }
    }
}

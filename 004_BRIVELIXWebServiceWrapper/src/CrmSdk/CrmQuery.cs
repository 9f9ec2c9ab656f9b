/*
 * Query objects for RetrieveMultiple: a QueryExpression or QueryByAttribute names an entity and a
 * column set, and its filters, links and orders are nested objects that XmlSerializer writes out
 * as the query XML. Both query kinds derive from QueryBase, whose XmlInclude attributes let the
 * concrete type go out under xsi:type wherever a QueryBase is declared. Enum members are written
 * by name, so their spelling must match the schema, while their order only fixes each enum's
 * default. The helper collections are typed lists, and LinkEntityHelperCollection also keeps the
 * entity its links start from.
 */
namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    // The CRM 2006 query types of the CrmService proxy, and the collections of 004's query helpers.

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    [Serializable]
    public class AllColumns : ColumnSetBase
    {
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    [XmlInclude(typeof(QueryExpression))]
    [XmlInclude(typeof(QueryByAttribute))]
    [Serializable]
    public abstract class QueryBase
    {
        /// <summary>
        /// AllColumns, the one ColumnSetBase subclass here, asks CRM for every attribute of the
        /// entity; EntityName is the schema name of the entity queried.
        /// </summary>
        public ColumnSetBase ColumnSet { get; set; }
        public string EntityName { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    [Serializable]
    public class QueryExpression : QueryBase
    {
        /// <summary>
        /// Criteria filters the records of EntityName, LinkEntities join further entities to them,
        /// and Orders sorts the result in array order.
        /// </summary>
        public FilterExpression Criteria { get; set; }
        public LinkEntity[] LinkEntities { get; set; }
        public OrderExpression[] Orders { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    [Serializable]
    public class QueryByAttribute : QueryBase
    {
        /// <summary>
        /// Attributes and Values are matched by position, Attributes[i] equal to Values[i], and all
        /// pairs must hold, so both arrays need the same length.
        /// </summary>
        [XmlArrayItem("Attribute", IsNullable = false)]
        public string[] Attributes { get; set; }
        [XmlArrayItem("Value", IsNullable = false)]
        public object[] Values { get; set; }
        public OrderExpression[] Orders { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    [Serializable]
    public class FilterExpression
    {
        /// <summary>
        /// And is LogicalOperator's first member, so a new FilterExpression ANDs its Conditions and
        /// Filters unless set to Or; nesting mixes them, e.g. an And filter over condition A and an
        /// Or filter of B and C reads A and (B or C).
        /// </summary>
        public LogicalOperator FilterOperator { get; set; }
        public ConditionExpression[] Conditions { get; set; }
        public FilterExpression[] Filters { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    [Serializable]
    public class ConditionExpression
    {
        public string AttributeName { get; set; }
        public ConditionOperator Operator { get; set; }
        /// <summary>
        /// Each value goes out with an xsi:type from its runtime type; how many are needed depends
        /// on Operator: none for Null and NotNull, two for Between, any number for In and NotIn.
        /// </summary>
        [XmlArrayItem("Value", IsNullable = false)]
        public object[] Values { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    [Serializable]
    public class LinkEntity
    {
        /// <summary>
        /// The join matches LinkFromAttributeName on LinkFromEntityName to LinkToAttributeName on
        /// LinkToEntityName; JoinOperator defaults to Inner, LinkCriteria filters the linked
        /// records, and nested LinkEntities chain further joins.
        /// </summary>
        public string LinkFromAttributeName { get; set; }
        public string LinkFromEntityName { get; set; }
        public string LinkToEntityName { get; set; }
        public string LinkToAttributeName { get; set; }
        public JoinOperator JoinOperator { get; set; }
        public FilterExpression LinkCriteria { get; set; }
        public LinkEntity[] LinkEntities { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    [Serializable]
    public class OrderExpression
    {
        public string AttributeName { get; set; }
        public OrderType OrderType { get; set; }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    public enum ConditionOperator
    {
        Equal, NotEqual, GreaterThan, LessThan, GreaterEqual, LessEqual, Like, In, NotIn,
        Between, NotBetween, Null, NotNull
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    public enum LogicalOperator
    {
        And, Or
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    public enum JoinOperator
    {
        Inner, LeftOuter
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/crm/2006/Query")]
    public enum OrderType
    {
        Ascending, Descending
    }

    public class ConditionExpressionHelperCollection : List<ConditionExpressionHelper>
    {
    }

    public class FilterExpressionHelperCollection : List<FilterExpressionHelper>
    {
    }

    /// <summary>The links of one entity; entityName is the entity they start from.</summary>
    public class LinkEntityHelperCollection : List<LinkEntityHelper>
    {
        public string EntityName { get; }

        /// <summary>
        /// EntityName has no setter and there is no parameterless constructor, so each collection
        /// receives its starting entity once, here, and keeps it.
        /// </summary>
        public LinkEntityHelperCollection(string entityName)
        {
            this.EntityName = entityName;
        }
    }
}

// Stands in for the query types of the Microsoft Dynamics CRM 4.0 SDK (microsoft.crm.sdk.dll,
// namespace Microsoft.Crm.Sdk.Query), with the XML names of CRM's 2006 query schema.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Microsoft.Crm.Sdk.Query
{
    [XmlType(Namespace = Ns.Query)]
    [XmlInclude(typeof(ColumnSet)), XmlInclude(typeof(AllColumns))]
    public abstract class ColumnSetBase
    {
    }

    [XmlType(Namespace = Ns.Query)]
    public class AllColumns : ColumnSetBase
    {
    }

    [XmlType(Namespace = Ns.Query)]
    public class ColumnSet : ColumnSetBase
    {
        public ColumnSet() { }
        public ColumnSet(params string[] attributes) { Attributes.AddRange(attributes); }
        [XmlArrayItem("Attribute", IsNullable = false)]
        public List<string> Attributes { get; set; } = new List<string>();
        public void AddColumn(string attributeName) { Attributes.Add(attributeName); }
    }

    [XmlType(Namespace = Ns.Query)]
    [XmlInclude(typeof(QueryExpression))]
    public abstract class QueryBase
    {
        public ColumnSetBase ColumnSet { get; set; }
        public string EntityName { get; set; }
    }

    [XmlType(Namespace = Ns.Query)]
    public class QueryExpression : QueryBase
    {
        public FilterExpression Criteria { get; set; }
    }

    [XmlType(Namespace = Ns.Query)]
    public class FilterExpression
    {
        public LogicalOperator FilterOperator { get; set; }
        public List<ConditionExpression> Conditions { get; set; } = new List<ConditionExpression>();
    }

    [XmlType(Namespace = Ns.Query)]
    public class ConditionExpression
    {
        public string AttributeName { get; set; }
        public ConditionOperator Operator { get; set; }
        [XmlArrayItem("Value", IsNullable = false)]
        public object[] Values { get; set; }
    }

    [XmlType(Namespace = Ns.Query)]
    public enum ConditionOperator
    {
        /// <summary>
        /// Only Equal here; the SDK's ConditionOperator has many more, such as NotEqual and Like.
        /// </summary>
        Equal
    }

    [XmlType(Namespace = Ns.Query)]
    public enum LogicalOperator
    {
        /// <summary>
        /// Only And here; the SDK's LogicalOperator also has Or.
        /// </summary>
        And
    }
}

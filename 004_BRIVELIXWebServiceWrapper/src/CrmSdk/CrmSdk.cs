namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;
    using System.Xml.Serialization;
    using System.Web;
    
    public static class SubscriptionHandlingType
    {
        public const int Default = 0;
        public const int OptimizedStageModifiedOn = 1;

        public static bool IsValid(int handlingType)
        {
            return (handlingType == Default || handlingType == OptimizedStageModifiedOn);
        }
    }

    public sealed class AuthenticationType
    {
        /// <summary>
        /// Authentication data is Active Directory (domain) credential.
        /// </summary>
        public const int AD = 0;
        /// <summary>
        /// Authentication data is Passport credential.
        /// </summary>
        public const int Passport = 1;
        public const int Spla = 2; 
    }

    public class LinkEntityHelper
    {
        private string _fromEntityName;
        private string _fromAttributeName;
        private string _toEntityName;
        private string _toAttributeName;
        private JoinOperator _joinOperator;
        private FilterExpressionHelper _criteria;
        private LinkEntityHelperCollection _linkEntities;

        public string FromEntityName
        {
            get { return this._fromEntityName; }
        }

        public string FromAttributeName
        {
            get { return this._fromAttributeName; }
        }

        public string ToEntityName
        {
            get { return this._toEntityName; }
        }

        public string ToAttributeName
        {
            get { return this._toAttributeName; }
        }

        public JoinOperator JoinOperator
        {
            get { return this._joinOperator; }
        }

        public FilterExpressionHelper Criteria
        {
            get { return this._criteria; }
            set { this._criteria = value; }
        }

        public LinkEntityHelperCollection LinkEntities
        {
            get { return this._linkEntities; }
        }

        public LinkEntityHelper(string fromEntityName, string fromAttributeName, string toEntityName, string toAttributeName, JoinOperator joinOperator)
        {
            this._fromEntityName = fromEntityName;
            this._fromAttributeName = fromAttributeName;
            this._toEntityName = toEntityName;
            this._toAttributeName = toAttributeName;
            this._joinOperator = joinOperator;
            this._criteria = new FilterExpressionHelper();
            this._linkEntities = new LinkEntityHelperCollection(this._toEntityName);
        }
    }

    public class ConditionExpressionHelper
    {
        internal ConditionExpression _conditionExpression;

        public string AttributeName
        {
            get { return this._conditionExpression.AttributeName; }
            set { this._conditionExpression.AttributeName = value; }
        }

        public ConditionOperator ConditionOperator
        {
            get { return this._conditionExpression.Operator; }
            set { this._conditionExpression.Operator = value; }
        }

        public object[] Values
        {
            get { return this._conditionExpression.Values; }
        }

        public ConditionExpressionHelper()
        {
            this._conditionExpression = new ConditionExpression();
        }

        public ConditionExpressionHelper(string attributeName, ConditionOperator conditionOperator)
            : this()
        {
            this._conditionExpression.AttributeName = attributeName;
            this._conditionExpression.Operator = conditionOperator;
        }

        public ConditionExpressionHelper(string attributeName, ConditionOperator conditionOperator, object value)
            : this(attributeName, conditionOperator)
        {
            this._conditionExpression.Values = new object[] { value };
        }

        public ConditionExpressionHelper(string attributeName, ConditionOperator conditionOperator, object[] values)
            : this(attributeName, conditionOperator)
        {
            this._conditionExpression.Values = values;
        }
    }

    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ColumnSet))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AllColumns))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2006/Query")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public abstract class ColumnSetBase {
    }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2006/Query")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ColumnSet : ColumnSetBase {	
    	private string[] attributesField;
    	
    	public ColumnSet() {
    	}
    	
    	public ColumnSet(string[] attributes) {
    		this.Attributes = attributes;
    	}

        [System.Xml.Serialization.XmlArrayItemAttribute("Attribute", IsNullable=false)]
        public string[] Attributes {
            get {
                return this.attributesField;
            }
            set {
                this.attributesField = value;
            }
        }
    }
}

/*
 * Holds one node of a query filter tree: a logical operator joining its conditions and nested
 * child filters. The constructor creates both collections, and they have no setters, so callers
 * add to them rather than replace them.
 */
namespace BRIVELIX.WebServiceWrapper.CrmSdk
{
    public class FilterExpressionHelper
    {
        private LogicalOperator _filterOperator;
        private ConditionExpressionHelperCollection _conditions;
        private FilterExpressionHelperCollection _filters;

        public LogicalOperator FilterOperator
        {
            get { return this._filterOperator; }
            set { this._filterOperator = value; }
        }

        public ConditionExpressionHelperCollection Conditions
        {
            get { return this._conditions; }
        }

        public FilterExpressionHelperCollection Filters
        {
            get { return this._filters; }
        }

        public FilterExpressionHelper()
        {
            // A new filter joins its conditions with And unless FilterOperator is set.
            this._filterOperator = LogicalOperator.And;
            this._conditions = new ConditionExpressionHelperCollection();
            this._filters = new FilterExpressionHelperCollection();
        }
    }
}

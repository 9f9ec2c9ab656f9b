// Stand-in for the Microsoft Dynamics CRM 4.0 server's query processor: QueryExpression (conditions, nested
// filters, link-entities, orders, column sets) and QueryByAttribute over the stored records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BRIVELIX.WebServiceWrapper.CrmSdk;

namespace CrmServer
{
    public static class Query
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static BusinessEntityCollection Run(QueryBase query, bool dynamic)
        {
            Metadata.Require(query.EntityName);
            IEnumerable<Rec> rows = Store.S.Records.Where(r => r.Entity == query.EntityName);
            OrderExpression[] orders;
            QueryExpression e = query as QueryExpression;
            if (e != null)
            {
                rows = rows.Where(r => Match(r, e.Criteria) && (e.LinkEntities ?? new LinkEntity[0]).All(l => Linked(r, l)));
                orders = e.Orders;
            }
            else
            {
                QueryByAttribute a = (QueryByAttribute)query;
                rows = rows.Where(r => a.Attributes.Select((name, i) => Compare(Norm(r.Get(name)), a.Values[i]) == 0).All(b => b));
                orders = a.Orders;
            }
            List<Rec> list = rows.OrderBy(r => r, Comparer<Rec>.Create((x, y) =>
            {
                foreach (OrderExpression o in orders ?? new OrderExpression[0])
                {
                    string a = Norm(x.Get(o.AttributeName)), b = Norm(y.Get(o.AttributeName));
                    int c = a == null || b == null ? (a == null ? 0 : 1) - (b == null ? 0 : 1) : Compare(a, b);
                    if (c != 0) return o.OrderType == OrderType.Descending ? -c : c;
                }
                return 0;
            })).ToList();
            return new BusinessEntityCollection
            {
                EntityName = query.EntityName,
                BusinessEntities = list.Select(r => Records.ToEntity(r, query.ColumnSet, dynamic)).ToArray()
            };
        }

        // A row passes a link when a record of the linked entity joins it and meets the link's criteria and
        // its own links; an outer link always passes (only the main entity's columns are returned).
        static bool Linked(Rec row, LinkEntity link)
        {
            Metadata.Require(link.LinkToEntityName);
            string from = Norm(row.Get(link.LinkFromAttributeName));
            return link.JoinOperator == JoinOperator.LeftOuter || from != null && Store.S.Records.Any(t => t.Entity == link.LinkToEntityName
                && Compare(from, t.Get(link.LinkToAttributeName)) == 0 && Match(t, link.LinkCriteria)
                && (link.LinkEntities ?? new LinkEntity[0]).All(l => Linked(t, l)));
        }

        static bool Match(Rec r, FilterExpression filter)
        {
            if (filter == null) return true;
            List<bool> results = (filter.Conditions ?? new ConditionExpression[0]).Select(c => Test(r, c))
                .Concat((filter.Filters ?? new FilterExpression[0]).Select(f => Match(r, f))).ToList();
            return results.Count == 0 || (filter.FilterOperator == LogicalOperator.Or ? results.Any(b => b) : results.All(b => b));
        }

        // SQL semantics: a condition on an empty attribute does not hold.
        static bool Test(Rec r, ConditionExpression c)
        {
            string v = Norm(r.Get(c.AttributeName));
            if (v == null) return false;
            switch (c.Operator)
            {
                case ConditionOperator.Equal: return Compare(v, c.Values[0]) == 0;
                case ConditionOperator.NotEqual: return Compare(v, c.Values[0]) != 0;
                case ConditionOperator.GreaterEqual: return Compare(v, c.Values[0]) >= 0;
                case ConditionOperator.LessEqual: return Compare(v, c.Values[0]) <= 0;
                case ConditionOperator.Like: return Regex.IsMatch(v, "^" + Regex.Escape(Norm(c.Values[0])).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                default: throw Store.Fault("The condition operator " + c.Operator + " is not supported.");
            }
        }

        /// <summary>A stored or query value as comparable text: the Value of CRM types, guids in one form, booleans as 1/0.</summary>
        static string Norm(object v)
        {
            if (v == null || v is Rec[] || Store.IsNull(v)) return null;
            v = Records.ValueOf(v);
            if (v == null) return null;
            if (v is bool) return (bool)v ? "1" : "0";
            string s = v is IFormattable ? ((IFormattable)v).ToString(null, Inv) : v.ToString();
            Guid g;
            return Guid.TryParse(s, out g) ? g.ToString() : s;
        }

        // Numbers compare as numbers, everything else as case-insensitive text (ISO dates sort as text).
        static int Compare(string a, object value)
        {
            string b = Norm(value);
            decimal x, y;
            if (b == null) return a == null ? 0 : 1;
            if (decimal.TryParse(a, NumberStyles.Float, Inv, out x) && decimal.TryParse(b, NumberStyles.Float, Inv, out y)) return x.CompareTo(y);
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}

using BRIVELIX.WebServiceWrapper.CrmSdk;
using Xunit;

namespace QProject.Tests
{
    public class QueryHelperTests
    {
        [Fact]
        public void LinkEntityHelperStartsItsOwnLinksFromTheTargetEntityWithAnAndFilter()
        {
            LinkEntityHelper link = new LinkEntityHelper("obvaza_q_projecttask", "obvaza_taskprojectid", "obvaza_q_project", "obvaza_q_projectid", JoinOperator.Inner);

            Assert.Equal("obvaza_q_project", link.LinkEntities.EntityName);
            Assert.Empty(link.LinkEntities);
            Assert.Equal(LogicalOperator.And, link.Criteria.FilterOperator);
            Assert.Empty(link.Criteria.Conditions);
            Assert.Empty(link.Criteria.Filters);
        }

        [Fact]
        public void ConditionExpressionHelperWrapsOneValueOrMany()
        {
            ConditionExpressionHelper one = new ConditionExpressionHelper("obvaza_stage", ConditionOperator.Equal, 2);
            ConditionExpressionHelper many = new ConditionExpressionHelper("obvaza_stage", ConditionOperator.In, new object[] { 1, 2 });

            Assert.Equal(new object[] { 2 }, one.Values);
            Assert.Equal(new object[] { 1, 2 }, many.Values);
            Assert.Equal(ConditionOperator.In, many.ConditionOperator);
        }
    }
}

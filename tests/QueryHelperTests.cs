/*
 * Checks that a new link from tasks to their project names its nested link collection after the
 * target entity, starts with no nested links, and starts with an empty filter joined by And.
 */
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

            // The third constructor argument, the linked-to entity, names the nested collection,
            // not the first argument.
            Assert.Equal("obvaza_q_project", link.LinkEntities.EntityName);
            Assert.Empty(link.LinkEntities);
            Assert.Equal(LogicalOperator.And, link.Criteria.FilterOperator);
            Assert.Empty(link.Criteria.Conditions);
            Assert.Empty(link.Criteria.Filters);
        }
    }
}

/*
 * Integration tests for the site structure, plus a check of the character rule for labels. The
 * first test builds a content domain, a root node and a news list node, saves two articles under
 * the list, and checks that both article queries find them. The domain and root node are saved in
 * a transaction that is committed. The list node and the articles are written afterwards in a
 * second transaction.
 */
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Cms.Portal.Domain;
using QuaraNo.Cms.Nodes;
using QuaraNo.Cms.Portal.Nodes;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Authentication;
using System;
using System.Linq;
using QuaraNo.Cms.Portal.Common.Nodes;
using System.Collections.Generic;
using QuaraNo.Orm.Entities;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Portal.Common.ListArticles;
using Microsoft.Extensions.DependencyInjection;
using System.Text.RegularExpressions;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Nodes
{
#pragma warning disable CS8620
    public class NodeTests : IClassFixture<PortalTestHostContext>
    {
        #region Fields
        private UnitTestWebHost<PortalTestStartup> _webhost;
        #endregion
        #region Constructors
        public NodeTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }
        #endregion

        #region Public methods

        [Fact]
        public void ArticleListTests()
        {
            using (var scope = _webhost.CreateNewScope())
            using (var requestContext = scope.CreateLocalRequestSystemAccountContext())
            using (EntityHelper entityHelper = EntityHelper.Create())
            {
                entityHelper.Transaction();

                var services = scope.ServiceProvider;

                DomainHelper? domainHelper = services.GetService<DomainHelper>();
                Assert.NotNull(domainHelper);

                // Saves a content domain whose only DNS name, localhost, is marked default. Its id
                // is used by the root node's profile.
                DomainModel? domainModel = domainHelper.Save(entityHelper, requestContext, new DomainModel()
                {
                    Name = "Test site",
                    Role = DomainRole.Content,
                    DnsNames = new List<SimpleDomainDnsModel>()
                    {
                        new SimpleDomainDnsModel()
                        {
                            Dns = "localhost",
                            Default = true
                        }
                    }
                });

                Assert.NotNull(domainModel?.Id);

                SiteStructureHelper? siteStructureHelper = services.GetService<SiteStructureHelper>();
                Assert.NotNull(siteStructureHelper);

                NodeHelper? nodeHelper = services.GetService<NodeHelper>();
                Assert.NotNull(nodeHelper);

                IListNodeService? listNodeService = services.GetService<IListNodeService>();
                Assert.NotNull(listNodeService);

                // The returned id is named domainId but identifies the new root node, whose single
                // profile links it to the domain just saved.
                uint domainId = nodeHelper.SaveNode(entityHelper, requestContext, new NodeModel()
                {
                    Profiles = new List<NodeProfileModel>()
                    {
                        new NodeProfileModel() 
                        { 
                            FkDomain = domainModel.Id, 
                            Description = "Default profile"
                        }
                    },
                    Label = "Default profile",
                    ContentType = eNodeContentType.Root,
                    State = eNodeState.Enable
                }, 
                CmsAuthorizationRoles.Administrator);

                Assert.NotEqual(0U, domainId);
                entityHelper.Commit();

                entityHelper.Transaction();
                // Saved with PkId set to the root node's id, as a list node with the News article
                // format. The returned id becomes the NodeId of both articles.
                uint fkSpecialNode = nodeHelper.SaveNode(entityHelper, requestContext, new NodeModel()
                {
                    PkId = domainId,
                    ContentType = eNodeContentType.List,
                    State = eNodeState.Enable,
                    Title = "News",
                    TitleMenu = "News",
                    ArticleFormat = eNodeArticleFormat.News
                }, 
                CmsAuthorizationRoles.Administrator);

                Assert.NotEqual(0U , fkSpecialNode);

                // Item 1 is dated today at midnight and item 2 a year earlier. Both are no later
                // than the DateTime.Now passed to the queries below.
                DateTime today = DateTime.Now.Date;

                List<ListArticleModel> model = new List<ListArticleModel>()
                {
                    new ListArticleModel() { NodeId = fkSpecialNode, DateArticle = today, Title = "Item 1", ArticleFormat = eNodeArticleFormat.News, Tags = new List<string>() { "News" }, Description = "Dit is item 1", State = eNodeState.Enable, Url="item_1"},
                    new ListArticleModel() { NodeId = fkSpecialNode, DateArticle = today.AddYears(-1), Title = "Item 2", ArticleFormat = eNodeArticleFormat.News, Tags = new List<string>() { "News", "Last year", "In the past" }, Description = "Dit is item 2 from last year", State = eNodeState.Enable, Url="item_2"}
                };

                foreach (ListArticleModel item in model)
                {
                    // Each save must return a model with an id, so a rejected article fails here
                    // rather than at the count check.
                    Assert.NotNull(listNodeService.Save(requestContext, entityHelper, item)?.Id);
                }

                // Queries by the list node's id with the frontend selection, expecting both
                // articles back. The three-tag check confirms that item 2 kept all its tags.
                var listResult = ViewNodeModel.FindArticles(entityHelper, new List<uint>() { fkSpecialNode }, ListArticleSelection.Frontend, null, null, null, DateTime.Now);
                
                Assert.NotNull(listResult);
                Assert.Equal(2, listResult.Count);
                Assert.Contains(listResult, new Predicate<ArticleModel>(a => a.Tags.Count() == 3));

                // Runs the same search from a node object that carries only the id, and expects
                // the same two results.
                var listNodeResult = ViewNodeModel.FindArticleNodes(entityHelper, new DynamicNode() { Id = fkSpecialNode }, ListArticleSelection.Frontend, null, null, null, DateTime.Now);
                Assert.NotNull(listNodeResult);
                Assert.Equal(2, listNodeResult.Count);
            }
        }

        [Fact]
        public void ValidateLabelTest()
        {
            // Allows letters, digits, underscore and hyphen only. The * quantifier also lets an
            // empty string match, while a space, as in "test 123", does not.
            Regex regex = new Regex(@"^[a-zA-Z0-9_-]*$");

            Assert.Matches(regex, "test");
            Assert.Matches(regex, "test123");
            Assert.DoesNotMatch(regex, "test 123");
        }
        #endregion
    }
}

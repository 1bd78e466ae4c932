/*
 * A plain holder of settable flags and counts with no logic of its own; each bool records whether
 * two compared instances were equal and each int a count, so what a value means rests wholly on
 * the code that fills it.
 */
namespace QuaraNo.Cms.Portal.Tests.Cms
{
    /// <summary>
    /// What RequestStack/TestScopes found when it compared services across two sibling scopes.
    /// </summary>
    public class ScopeTestModel
    {
        public bool ScopedModelEqual { get; set; }
        public bool CmsRequestContextStackEqual { get; set; }
        public bool CreateLocalRequestContextEqual { get; set; }
        /// <summary>
        /// Count1 and Count2 are set independently; nothing here ties one to the other or checks
        /// that they agree.
        /// </summary>
        public int Count1 { get; set; }
        public int Count2 { get; set; }
        public bool localRequestOnStackEqual { get; set; }
        public bool localRequestOnStackEqual2 { get; set; }
        public int localRequestOnStack1Count { get; set; }
        public int localRequestOnStack2Count { get; set; }
        public bool SingletonEqual1 { get; set; }
        public bool SingletonEqual2 { get; set; }
        public bool TransientEqual1 { get; set; }
        public bool TransientEqual2 { get; set; }
        public bool TransientEqual3 { get; set; }
    }
}

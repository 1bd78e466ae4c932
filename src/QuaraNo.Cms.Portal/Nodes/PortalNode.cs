namespace QuaraNo.Cms.Nodes
{
    /// <summary>
    /// Makes a portal controller's action a node of the portal, listed on its home unless hidden.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PortalNodeAttribute : Attribute
    {
        public string Name { get; set; }

        /// <summary>
        /// The tab the node is listed under.
        /// </summary>
        public string Tabgroup { get; set; }

        /// <summary>
        /// The node's place in its tab (lowest first).
        /// </summary>
        public int Order { get; set; }

        public bool Hide { get; set; }
    }

    /// <summary>
    /// A portal node: its attribute, its action and its controller's authorization.
    /// </summary>
    public class PortalSiteNode
    {
        public PortalNodeAttribute Node { get; set; }

        /// <summary>
        /// The controller's name without "Controller".
        /// </summary>
        public string Controller { get; set; }

        public string Action { get; set; }

        /// <summary>
        /// The controller class's authorization attribute (its own, else its base's).
        /// </summary>
        public AuthorizationRequiredAttribute AuthorizationAttribute { get; set; }
    }

    /// <summary>
    /// The portal's nodes, found once.
    /// </summary>
    public class NodeContainer
    {
        /// <summary>
        /// Each node by its attribute (compared by reference).
        /// </summary>
        public Dictionary<PortalNodeAttribute, PortalSiteNode> NodeByAttribute { get; } = new(ReferenceEqualityComparer.Instance);
    }
}

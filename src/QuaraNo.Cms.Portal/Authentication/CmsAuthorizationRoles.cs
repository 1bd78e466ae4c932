namespace QuaraNo.Cms.Authentication
{
    /// <summary>
    /// What an authorization lets its accounts do on a domain.
    /// </summary>
    public enum CmsAuthorizationRoles
    {
        ViewAdmin = 1,
        ManageAccountAuthorization = 2
    }
}

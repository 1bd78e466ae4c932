namespace QuaraNo.Cms.Cookies
{
    /// <summary>
    /// The cookie choice as an action reports it: whether it is set and which optional categories
    /// are allowed.
    /// </summary>
    public class CookieSettingsModel
    {
        public bool Set { get; set; }

        public bool AllowAnalytics { get; set; }

        public bool AllowSocialMedia { get; set; }
    }
}

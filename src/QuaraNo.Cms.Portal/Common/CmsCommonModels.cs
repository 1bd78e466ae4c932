namespace QuaraNo.Cms.Common
{
    /// <summary>
    /// The scheme of a canonical address.
    /// </summary>
    public enum HttpProtocols
    {
        Http,
        Https
    }

    /// <summary>
    /// Cultures the CMS is translated in.
    /// </summary>
    public enum AvailableCultures
    {
        NlNl = 1,
        EnGb = 2,
        Dutch = NlNl,
        English = EnGb
    }

    /// <summary>
    /// The page layout views use; set by a controller for the views it renders.
    /// </summary>
    public class CmsViewHelper
    {
        public string Layout { get; set; }
    }
}

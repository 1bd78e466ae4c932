namespace QuaraNo.Cms.Resources
{
    /// <summary>
    /// The CMS's texts: CmsMessages.resx (English) and its translations beside it.
    /// </summary>
    public class CmsMessages
    {
    }
}

/*
 * JSON shape returned by the RequestStack controller's CreateLocal action.
 */
namespace QuaraNo.Cms.Portal.Tests.Cms
{
    public class CreateLocalResponse
    {
        public bool? HasContext { get; set; }
        public bool? IsRequestHelper { get; set; }
        public string Key { get; set; }
    }
}

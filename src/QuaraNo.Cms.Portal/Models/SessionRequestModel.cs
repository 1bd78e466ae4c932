using Newtonsoft.Json;

namespace QuaraNo.Cms.Models
{
    /// <summary>
    /// A posted body that carries the session's request token.
    /// </summary>
    public class SessionRequestModel
    {
        [JsonProperty("request-token")]
        public string? RequestToken { get; set; }
    }
}

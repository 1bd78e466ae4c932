/*
 * Round-trips a small payload through HMAC-SHA256 JWTs in two ways. One uses the JWT library's
 * encoder and builder directly with a shared secret. The other goes through EncrypedKeyhelper's
 * EncodeJwt and DecodeJwt. Each test checks that the token is not empty and that the sm value
 * survives decoding.
 */
using JWT;
using JWT.Algorithms;
using JWT.Builder;
using JWT.Serializers;
using Newtonsoft.Json;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Portal.Tests.Validation;

namespace QuaraNo.Cms.Portal.Tests.Validation;

public class JwtTokenTests
{
        [Fact]
        public void TokenTest()
        {
            var secret = "ar3ga34ga";

            var payload = new jwtModel()
            {
                sm=1,
                an=1
            };
            //// Create token using secret provided
            var token = CreateToken(secret, payload);

            Assert.NotNull(token);
            Assert.NotEmpty(token);

            // Decoding uses the same secret that signed the token; with signature checking
            // enabled, a different secret would throw instead of returning data.
            var decoded = DecodeToken<jwtModel>(secret, token);
            Assert.NotNull(decoded);
            Assert.NotNull(decoded.sm);
            Assert.Equal(payload.sm, decoded.sm);
        }

    /// <summary>
    /// Rejects a null or empty secret before any encoder is built.
    /// </summary>
    protected string CreateToken(string secret, object payload)
    {
        if (string.IsNullOrEmpty(secret))
        {
            throw new Exception("Api secret not set");
        }


        IJwtAlgorithm algorithm = new HMACSHA256Algorithm();
        IJsonSerializer serializer = new JsonNetSerializer();
        IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();
        // The encoder serializes header and payload with Json.NET, base64url-encodes them and
        // signs them with HMAC-SHA256 keyed by the secret.
        IJwtEncoder encoder = new JwtEncoder(algorithm, serializer, urlEncoder);

        return encoder.Encode(payload, secret);
    }


    protected T? DecodeToken<T>(string secret, string token) where T : class, new()
    {
        // MustVerifySignature makes Decode throw when the signature does not match the secret,
        // instead of returning the payload.
        return new JwtBuilder()
            .WithAlgorithm(new HMACSHA256Algorithm())
            .WithSecret(secret)
            .MustVerifySignature()
            .Decode<T>(token);
    }

    [Fact]
    public void TokenWithEncryptionHelperTest()
    {
        // Both constructor arguments are passed straight to the helper, and the test uses only its
        // encode and decode methods.
        var encrypedKeyHelper = new EncrypedKeyhelper("q4h5hyw54r", "43ha45hgarebre");

        var payload = new jwtModel()
        {
            sm = 344,
            an = 346
        };

        var token = encrypedKeyHelper.EncodeJwt(payload);

        Assert.NotNull(token);
        Assert.NotEmpty(token);


        var decoded = encrypedKeyHelper.DecodeJwt<jwtModel>(token);
        Assert.NotNull(decoded);
        Assert.NotNull(decoded.sm);
        Assert.Equal(payload.sm, decoded.sm);
    }


    /// <summary>
    /// Both properties are nullable, so a claim missing from the token decodes to null. That is
    /// what the NotNull checks on sm catch.
    /// </summary>
    public class jwtModel
{
    public int? sm {get;set;}
    public int? an { get; set; }
}
}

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
            // Any non-empty string works as the HMAC secret; the token has to decode with this
            // same value.
            var SessionToken = "ar3ga34ga";

            var payload = new jwtModel()
            {
                sm=1,
                an=1
            };
            //// Create token using secret provided
            var token = CreateToken(SessionToken, (object)payload);

            Assert.NotNull(token);
            Assert.NotEmpty(token);

            var decodedp = DecodeToken<jwtModel>(SessionToken, token);
            Assert.NotNull(decodedp);
            Assert.NotNull(decodedp.sm);
            Assert.Equal(payload.sm, decodedp.sm);
        }

    protected string CreateToken(string secret, object payload)
    {
        // Null or empty is refused before encoding, so a token is never signed with no key.
        if (string.IsNullOrEmpty(secret))
        {
            throw new Exception("Api secret not set");
        }


        IJwtAlgorithm algorithm = new HMACSHA256Algorithm();
        IJsonSerializer serializer = new JsonNetSerializer(); ;
        IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();
        IJwtEncoder encoder = new JwtEncoder(algorithm, serializer, urlEncoder);

        var jwt = encoder.Encode(payload, secret);
        return jwt;
    }


    /// <summary>
    /// Verification throws on a bad signature, so a null return is never reached by tampering.
    /// </summary>
    protected T? DecodeToken<T>(string secret, string token) where T : class, new()
    {
        var decoded = new JwtBuilder()
            .WithAlgorithm(new HMACSHA256Algorithm())
            .WithSecret(secret)
            .MustVerifySignature()
            .Decode<T>(token);

        return decoded;
    }

    [Fact]
    public void TokenWithEncryptionHelperTest()
    {
        // The helper is built from two key strings; encoding and decoding both use this instance.
        var encrypedKeyHelper = new EncrypedKeyhelper("q4h5hyw54r", "43ha45hgarebre");

        var payload = new jwtModel()
        {
            sm = 344,
            an = 346
        };

        var token = encrypedKeyHelper.EncodeJwt(payload);

        Assert.NotNull(token);
        Assert.NotEmpty(token);


        var decodedp = encrypedKeyHelper.DecodeJwt<jwtModel>(token);
        Assert.NotNull(decodedp);
        Assert.NotNull(decodedp.sm);
        Assert.Equal(payload.sm, decodedp.sm);
    }


    /// <summary>
    /// Short names are the JSON claim names; nullable ints let a missing claim stay null.
    /// </summary>
    public class jwtModel
{
    public int? sm {get;set;}
    public int? an { get; set; }
}
}

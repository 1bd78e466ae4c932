/*
 * Checks that a payload survives a round trip through an HMAC-SHA256 JWT. CreateToken signs the
 * serialized object with a shared secret, and DecodeToken reads it back with the same secret and
 * checks the signature. The second test does the same round trip through EncrypedKeyhelper.
 */
using System;
using JWT;
using JWT.Algorithms;
using JWT.Builder;
using JWT.Serializers;
using QuaraNo.Cms.Common;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests
{
    public class JwtTokenTests
    {

        [Fact]
        public void TokenTest()
        {
            // Encoding and decoding must use the same secret, or signature verification in
            // DecodeToken fails.
            var secret = "ar3ga34ga";
            
           var model = new jwtModel()
           {
               sm=1,
               an=1
           };
           var token =  CreateToken(secret , model);
            
            Assert.NotNull(token);
            Assert.NotEmpty(token);
           
            var decode = DecodeToken<jwtModel>(secret, token);
            Assert.NotNull(decode);
            Assert.NotNull(decode.sm);
            Assert.Equal(model.sm, decode.sm);
        }
        
        
        protected string CreateToken(string secret, object payload)
        {
            // A null or empty secret is rejected before any encoding happens.
            if (String.IsNullOrEmpty(secret))
            {
                throw new Exception("Api secret not set");
            }

            var algoritm = new HMACSHA256Algorithm();

            IJsonSerializer serializer = new JsonNetSerializer();
            IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();

            IJwtEncoder encoder = new JwtEncoder(algoritm, serializer, urlEncoder);

            return encoder.Encode(payload, secret);
        }

        protected T DecodeToken<T>(string secret, string token) where T : class, new()
        {
            // MustVerifySignature makes decoding throw on a bad signature instead of returning the
            // payload, and T needs a parameterless constructor so it can be deserialized.
            return new JwtBuilder()
                .WithAlgorithm(new HMACSHA256Algorithm())
                .WithSecret(secret)
                .MustVerifySignature().Decode<T>(token);
        }

        
        /// <summary>
        /// Nullable claims let a missing value come back as null, so the NotNull checks confirm the
        /// claim came through.
        /// </summary>
        public class jwtModel
        {
            public int? sm { get; set; }
            public int? an { get; set; } 
        }

        [Fact]
        public void TokenWithEncryptionHelperTest()
        {
            // The helper's constructor takes two string arguments, and encoding and decoding go
            // through the same instance.
            var helper = new EncrypedKeyhelper("q4h5hyw54r", "43ha45hgarebre");
            var payload = new jwtModel()
            {
                sm = 344,
                an = 346
            };
            var tokenJwt = helper.EncodeJwt(payload);
            Assert.NotNull(tokenJwt);
            Assert.NotEmpty(tokenJwt);
            var decoded = helper.DecodeJwt<jwtModel>(tokenJwt);
            Assert.NotNull(decoded);
            Assert.NotNull(decoded.sm);
            Assert.Equal(payload.sm, decoded.sm);
        }
    }
}

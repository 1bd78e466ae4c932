#pragma warning disable CS0618 // HMAC-SHA256 is the signature the CMS's tokens use
using System.Security.Cryptography;
using System.Text;
using JWT;
using JWT.Algorithms;
using JWT.Builder;
using JWT.Serializers;

namespace QuaraNo.Cms.Common
{
    /// <summary>
    /// Signs tokens and encrypts values with keys derived (HKDF-SHA256) from the two configured keys.
    /// </summary>
    public class EncrypedKeyhelper
    {
        private readonly byte[] _jwtSecret;
        private readonly byte[] _aesKey;

        public EncrypedKeyhelper(string key1, string key2)
        {
            if (string.IsNullOrEmpty(key1) || string.IsNullOrEmpty(key2))
                throw new ArgumentException("Both encryption keys must be set");
            _jwtSecret = DeriveKey(key1, key2, "jwt");
            _aesKey = DeriveKey(key1, key2, "aes");
        }

        private static byte[] DeriveKey(string key1, string key2, string purpose) =>
            HKDF.DeriveKey(HashAlgorithmName.SHA256, Encoding.UTF8.GetBytes(key2), 32,
                Encoding.UTF8.GetBytes(key1), Encoding.UTF8.GetBytes(purpose));

        /// <summary>
        /// The payload as a JWT (Json.NET, HMAC-SHA256).
        /// </summary>
        public string EncodeJwt(object payload) =>
            new JwtEncoder(new HMACSHA256Algorithm(), new JsonNetSerializer(), new JwtBase64UrlEncoder())
                .Encode(null, payload, _jwtSecret);

        /// <summary>
        /// The payload of a token from <see cref="EncodeJwt"/>; throws when its signature does not verify.
        /// </summary>
        public T DecodeJwt<T>(string token) =>
            new JwtBuilder().WithAlgorithm(new HMACSHA256Algorithm()).WithSecret(_jwtSecret)
                .MustVerifySignature().Decode<T>(token);

        /// <summary>
        /// AES-GCM: base64 of nonce, tag and cipher text.
        /// </summary>
        public string Encrypt(string plainText)
        {
            var plain = Encoding.UTF8.GetBytes(plainText);
            var result = new byte[AesGcm.NonceByteSizes.MaxSize + AesGcm.TagByteSizes.MaxSize + plain.Length];
            var nonce = result.AsSpan(0, AesGcm.NonceByteSizes.MaxSize);
            var tag = result.AsSpan(nonce.Length, AesGcm.TagByteSizes.MaxSize);
            RandomNumberGenerator.Fill(nonce);
            using var aes = new AesGcm(_aesKey, tag.Length);
            aes.Encrypt(nonce, plain, result.AsSpan(nonce.Length + tag.Length), tag);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// The text of <see cref="Encrypt"/>'s output; throws <see cref="CryptographicException"/> when it was
        /// altered or made with other keys.
        /// </summary>
        public string Decrypt(string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            int nonceSize = AesGcm.NonceByteSizes.MaxSize, tagSize = AesGcm.TagByteSizes.MaxSize;
            if (data.Length < nonceSize + tagSize)
                throw new CryptographicException("Encrypted value is too short");
            var plain = new byte[data.Length - nonceSize - tagSize];
            using var aes = new AesGcm(_aesKey, tagSize);
            aes.Decrypt(data.AsSpan(0, nonceSize), data.AsSpan(nonceSize + tagSize), data.AsSpan(nonceSize, tagSize), plain);
            return Encoding.UTF8.GetString(plain);
        }
    }
}

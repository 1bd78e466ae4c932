using System.Security.Cryptography;

namespace QuaraNo.Common.Encryption
{
    /// <summary>
    /// Cryptographically strong random values.
    /// </summary>
    public class RandomHelper
    {
        private const string Alphanumeric = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Letters and digits, <paramref name="length"/> long.
        /// </summary>
        public string RandomString(int length) => RandomNumberGenerator.GetString(Alphanumeric, length);
    }
}

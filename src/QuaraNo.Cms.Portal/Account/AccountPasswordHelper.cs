using System.Security.Cryptography;
using QuaraNo.Cms.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Account
{
    public enum PasswordValidation
    {
        Success,
        TooShort,
        TooWeak
    }

    /// <summary>
    /// Password rules and salted hashes.
    /// </summary>
    public class AccountPasswordHelper
    {
        public const int MinimumLength = 8;
        private const int Iterations = 10000;

        /// <summary>
        /// At least <see cref="MinimumLength"/> characters, with a letter and a digit or sign.
        /// </summary>
        public PasswordValidation ValidatePasswordRequirements(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < MinimumLength)
                return PasswordValidation.TooShort;
            if (!password.Any(char.IsLetter) || password.All(char.IsLetter))
                return PasswordValidation.TooWeak;
            return PasswordValidation.Success;
        }

        public string CreateSalt() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));

        public string HashPassword(string password, string salt)
        {
            var hash = Rfc2898DeriveBytes.Pbkdf2(password ?? "", Convert.FromBase64String(salt), Iterations, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Sets a new salt and the password's hash on the account (not saved).
        /// </summary>
        public void SetPassword(AccountEntity account, string password)
        {
            account.PasswordSalt = CreateSalt();
            account.PasswordHash = HashPassword(password, account.PasswordSalt);
        }

        public const string AccountLockedOut = "Account locked out";
        public const string InvalidCredentials = "Invalid credentials";

        /// <summary>
        /// The active, not locked-out account with these credentials, or null with the reason. A
        /// wrong password counts as a failed sign-in: past the threshold the account is locked out;
        /// a right one clears the count.
        /// </summary>
        public AccountEntity Authenticate(EntityHelper entityHelper, string email, string password, uint loginFailedThreshold, out string error)
        {
            var account = string.IsNullOrEmpty(email) ? null : entityHelper.FetchEntity<AccountEntity>(AccountFields.Email == email);
            error = account == null || account.IsActive != true ? InvalidCredentials : account.LockedOut == true ? AccountLockedOut : null;
            if (error != null)
                return null;
            var failed = CheckPassword(account, password) ? 0 : (account.LoginFailed ?? 0) + 1;
            if (failed > 0 || account.LoginFailed > 0)
            {
                var update = new AccountEntity { LoginFailed = failed };
                if (failed > loginFailedThreshold)
                    update.LockedOut = true;
                entityHelper.UpdateDirect(update, AccountFields.Id == account.Id);
            }
            if (failed == 0)
                return account;
            error = InvalidCredentials;
            return null;
        }

        public bool CheckPassword(AccountEntity account, string password)
        {
            if (account?.PasswordHash == null || account.PasswordSalt == null || password == null)
                return false;
            return CryptographicOperations.FixedTimeEquals(
                Convert.FromBase64String(HashPassword(password, account.PasswordSalt)),
                Convert.FromBase64String(account.PasswordHash));
        }
    }
}

/*
 * Scores passwords and generates random ones. CheckStrength starts from a base of 1 and adds a
 * point for each of length 8, length 12, a digit, mixed case and a non-alphanumeric character,
 * capped at VeryStrong. GetPassword draws 12 characters from a cryptographic RNG, one from each of
 * the four groups first, then shuffles them.
 */
using System;
using System.Linq;

namespace BikeGuard.Core.Security
{
    /// <summary>
    /// Hodnoti silu hesla podle delky a pouzitych skupin znaku
    /// </summary>
    public class PasswordAdvisor : IPasswordAdvisor
    {
        public PasswordScore CheckStrength(string password)
        {
            if (string.IsNullOrEmpty(password))
                return PasswordScore.Blank;
            if (password.Length < 4)
                return PasswordScore.VeryWeak;

            int score = 1;
            if (password.Length >= 8)
                score++;
            if (password.Length >= 12)
                score++;
            if (password.Any(char.IsDigit))
                score++;
            if (password.Any(char.IsLower) && password.Any(char.IsUpper))
                score++;
            if (password.Any(p => !char.IsLetterOrDigit(p)))
                score++;

            // Example: "Abcdefgh1" gets 1 base, +1 for length 8, +1 for a digit and +1 for mixed
            // case, which is 4, cast to the PasswordScore member with that value.
            return (PasswordScore)Math.Min(score, (int)PasswordScore.VeryStrong);
        }
    }

    public class PasswordGenerator : IPasswordGenerator
    {
        private static readonly string[] Groups = { "abcdefghijkmnopqrstuvwxyz", "ABCDEFGHJKLMNPQRSTUVWXYZ", "23456789", "!@#$%&*?+-" };
        private const int Length = 12;

        public string GetPassword()
        {
            var chars = new char[Length];
            using (var rnd = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                Func<int, int> next = max =>
                {
                    var b = new byte[4];
                    rnd.GetBytes(b);
                    // The modulo maps the 32-bit random value onto 0 to max-1.
                    return (int)(BitConverter.ToUInt32(b, 0) % max);
                };
                var all = string.Concat(Groups);
                for (int i = 0; i < Length; i++)
                {
                    // prvni znaky z kazde skupiny, aby heslo bylo silne
                    var group = i < Groups.Length ? Groups[i] : all;
                    chars[i] = group[next(group.Length)];
                }
                // A Fisher-Yates shuffle, so the guaranteed group characters do not always sit in
                // the first four positions.
                for (int i = Length - 1; i > 0; i--)
                {
                    var j = next(i + 1);
                    var t = chars[i]; chars[i] = chars[j]; chars[j] = t;
                }
            }
            return new string(chars);
        }
    }
}

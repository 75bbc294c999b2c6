/*
 * Unit checks of the password strength scorer, the password generator and the e-mail validation
 * attribute, each object built directly with no database or request context.
 */
using BikeGuard.Core.Attributes;
using BikeGuard.Core.Security;
using Xunit;

namespace BikeGuard.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// The rows show the scale step by step: empty is Blank, three letters VeryWeak, eight
        /// letters Weak, a digit added Medium, an upper-case letter added Strong, and 13 characters
        /// with a symbol VeryStrong.
        /// </summary>
        [Theory]
        [InlineData("", PasswordScore.Blank)]
        [InlineData("abc", PasswordScore.VeryWeak)]
        [InlineData("abcdefgh", PasswordScore.Weak)]
        [InlineData("abcdefgh1", PasswordScore.Medium)]
        [InlineData("Abcdefgh1", PasswordScore.Strong)]
        [InlineData("Abcdefghijk1!", PasswordScore.VeryStrong)]
        public void PasswordAdvisor_ScoresLengthAndCharacterClasses(string password, PasswordScore expected)
        {
            Assert.Equal(expected, new PasswordAdvisor().CheckStrength(password));
        }

        [Fact]
        public void PasswordGenerator_GivesDifferentStrongPasswords()
        {
            var generator = new PasswordGenerator();
            var first = generator.GetPassword();
            // The password is the assertion message, so a failure shows which generated value
            // scored too low.
            Assert.True(new PasswordAdvisor().CheckStrength(first) >= PasswordScore.Strong, first);
            Assert.NotEqual(first, generator.GetPassword());
        }

        /// <summary>
        /// Null counts as valid while an empty string does not.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("jan.novak@example.cz", true)]
        [InlineData("jan.novak", false)]
        [InlineData("jan@novak", false)]
        [InlineData("", false)]
        public void EmailValid_AcceptsMailAddressesOnly(string email, bool expected)
        {
            Assert.Equal(expected, new EmailValidAttribute().IsValid(email));
        }
    }
}

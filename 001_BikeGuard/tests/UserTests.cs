/*
 * Tests the user model in-process, each test on a fresh database from TestDatabase.Create that
 * starts with the seeded admin. NewUser saves an active user with the password Strong#Pass1, and
 * Save throws when the data is refused. The tests cover uniqueness and password-strength checks on
 * save, editing, list sorting, filtering and paging, the logged user's profile, and refused
 * log-ons.
 */
using System;
using System.Linq;
using BikeGuard.Core;
using BikeGuard.Core.Security;
using BikeGuard.Models.Accounts;
using Xunit;

namespace BikeGuard.Tests
{
    public class UserTests
    {
        public static Users.UserEdit NewUser(string userName, string email)
        {
            // The surname includes the user name, "Novak jan" for example, so each user's surname
            // differs.
            var user = new Users.UserEdit { UserName = userName, Name = "Jan", Surname = "Novak " + userName, Email = email, Password = "Strong#Pass1", Active = true };
            user.Save();
            return user;
        }

        [Fact]
        public void UserEdit_SavesNewUserAndRefusesDuplicates()
        {
            TestDatabase.Create();

            var user = NewUser("jan", "jan@example.cz");
            Assert.True(user.ID > 0);
            Assert.True(new User { UserName = "jan", Password = "Strong#Pass1" }.LogOn());

            // A repeated user name throws ApplicationException. An e-mail differing only in case
            // throws ExceptionValidate, so the e-mail comparison ignores case.
            Assert.Throws<ApplicationException>(() => NewUser("jan", "other@example.cz"));
            Assert.Throws<ExceptionValidate>(() => NewUser("petr", "JAN@example.cz"));
            // the seeded admin has no e-mail: a second user without one is refused too
            Assert.Throws<ExceptionValidate>(() => NewUser("petr", null));
            // A weak password is refused with ApplicationException.
            Assert.Throws<ApplicationException>(() => new Users.UserEdit { UserName = "weak", Name = "A", Surname = "B", Email = "w@example.cz", Password = "abc" }.Save());
            // Two users means the seeded admin and "jan": none of the refused saves left a record.
            Assert.Equal(2, Helper.GetModel().Users.Count());
        }

        [Fact]
        public void UserEdit_EditKeepsPasswordAndChangePasswordKeepsStrengthRule()
        {
            TestDatabase.Create();
            var user = NewUser("jan", "jan@example.cz");

            var edit = Users.UserEdit.GetByID(user.ID);
            edit.Surname = "Dvorak";
            edit.Save();
            // Saving the edit keeps the stored password, since the old one still logs on. The
            // log-on also sets Helper.User, whose full name is surname then name.
            Assert.True(new User { UserName = "jan", Password = "Strong#Pass1" }.LogOn());
            Assert.Equal("Dvorak Jan", Helper.User.FullName);

            // ChangePassword applies the strength rule by default, and passing false as the third
            // argument skips it.
            Assert.Throws<ApplicationException>(() => Users.UserEdit.ChangePassword(user.ID, "abc"));
            Users.UserEdit.ChangePassword(user.ID, "abc", false);
            Assert.True(new User { UserName = "jan", Password = "abc" }.LogOn());
        }

        [Fact]
        public void Users_ListIsSortedFilteredAndPaged()
        {
            TestDatabase.Create();
            NewUser("cecil", "c@example.cz");
            NewUser("bob", "b@example.cz");
            NewUser("bobby", "bb@example.cz");

            var list = new Users { Order = "UserName", OrderDir = OrderDirs.asc, Start = 1, Length = 2 };
            // Sorted ascending, the users are admin, bob, bobby, cecil. Start 1 skips admin and
            // Length 2 gives bob and bobby.
            Assert.Equal(new[] { "bob", "bobby" }, list.Data.Select(p => p.UserName));
            // CountData counts every matching user, 4, and not just the page.
            Assert.Equal(4, list.CountData);

            list = new Users { Order = "UserName", OrderDir = OrderDirs.desc, SpeedFiltr = "bob", Length = 10 };
            // The filter "bob" matches both bob and bobby, in descending order, and the count
            // covers the filtered set.
            Assert.Equal(new[] { "bobby", "bob" }, list.Data.Select(p => p.UserName));
            Assert.Equal(2, list.CountData);

            // full name: surname, then name
            foreach (var name in new[] { "Zdenek", "Adam" })
                new Users.UserEdit { UserName = name, Name = name, Surname = "Sorter", Email = name + "@example.cz", Password = "Strong#Pass1", Active = true }.Save();
            // Both users share the surname Sorter, so the given name decides the order: Adam
            // before Zdenek.
            list = new Users { Order = "Fullname", OrderDir = OrderDirs.asc, SpeedFiltr = "Sorter", Length = 10 };
            Assert.Equal(new[] { "Adam", "Zdenek" }, list.Data.Select(p => p.UserName));
        }

        [Fact]
        public void Profile_SavesOwnDataAndRefusesAnotherUsersEmail()
        {
            TestDatabase.Create();
            NewUser("jan", "jan@example.cz");
            TestDatabase.LogOnAdmin();

            var profile = Users.Profile.Get();
            profile.Name = "Karel";
            profile.Email = "admin@example.cz";
            profile.Password = null;
            profile.Save();
            // Saving the profile updates Helper.User, and the admin's full name shows its surname
            // first.
            Assert.Equal("BikeGuard Karel", Helper.User.FullName);
            Assert.Equal("admin@example.cz", Users.Profile.Get().Email);

            profile.Email = "jan@example.cz";
            // The e-mail of another user is refused on a profile save.
            Assert.Throws<ExceptionValidate>(() => profile.Save());
        }

        [Fact]
        public void LogOn_RefusesWrongPasswordAndInactiveUser()
        {
            TestDatabase.Create();
            var user = NewUser("jan", "jan@example.cz");

            Assert.False(new User { UserName = "admin", Password = "wrong" }.LogOn());
            // The failed log-on leaves no user logged on.
            Assert.False(Helper.User.IsLogged);

            var edit = Users.UserEdit.GetByID(user.ID);
            edit.Active = false;
            edit.Save();
            // An inactive user is refused even with the right password.
            Assert.False(new User { UserName = "jan", Password = "Strong#Pass1" }.LogOn());
        }
    }
}

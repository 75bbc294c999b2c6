/*
 * Holds the account view models and their database work. Users is a paged, sortable, filterable
 * list that loads lazily on the first read of Data, so Start, Length, Order, OrderDir and
 * SpeedFiltr must be set before that read. Profile reads and saves the signed-in user's own
 * record, looked up through Helper.User, while UserEdit creates or updates any account by id. Each
 * method opens its own bikesEntity from Helper.GetModel and disposes it before returning, and
 * duplicate emails are rejected with ExceptionValidate before changes are saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;

using BikeGuard.Core;
using BikeGuard.Core.Database;
using BikeGuard.Core.Security;

namespace BikeGuard.Models.Accounts
{
    public class Users
    {
        /// <summary>
        /// Null until Data is first read; afterwards the loaded page is reused, so later changes to
        /// the paging or sort properties have no effect on this instance.
        /// </summary>
        private List<User> m_data = null;

        public class User
        {
            /// <summary>
            /// Fullname puts the surname first, e.g. "Smith Ann" for surname Smith and name Ann; a
            /// null IsAdmin counts as false, and an admin always gets IsAllowEdit.
            /// </summary>
            public User(Core.Database.Users data)
            {
                ID = data.IDUser;
                UserName = data.UserName;
                Fullname = data.SurnameUser + " " + data.NameUser;
                Active = data.Active;
                IsAdmin = data.IsAdmin.HasValue && data.IsAdmin.Value;
                IsAllowEdit = IsAdmin || data.AllowEdit;
                Email = data.Email;
            }
            public bool Active { get; set; }
            public String Fullname { get; set; }
            public int ID { get; set; }
            public bool IsAdmin { get; set; }
            public bool IsAllowEdit { get; set; }
            public String UserName { get; set; }
            public string Email { get; set; }
        }

        /// <summary>
        /// Number of rows after filtering but before Skip/Take, i.e. the total the pager needs; it
        /// is set as a side effect of reading Data.
        /// </summary>
        public int CountData { get; internal set; }

        public List<User> Data
        {
            get
            {
                if (m_data == null)
                {
                    using (bikesEntity model = Helper.GetModel())
                    {
                        var query = model.Users.Select(p => p);

                        // An unknown or null Order falls to the default branch, which sorts by
                        // surname descending regardless of OrderDir.
                        switch (Order)
                        {
                            default:
                                query = query.OrderByDescending(p => p.SurnameUser);
                                break;
                            case "Fullname":
                                query = IsSortAsc ? query.OrderBy(p => p.SurnameUser).ThenBy(p => p.NameUser) : query.OrderByDescending(p => p.SurnameUser).ThenByDescending(p => p.NameUser);
                                break;
                            case "UserName":
                                query = IsSortAsc ? query.OrderBy(p => p.UserName) : query.OrderByDescending(p => p.UserName);
                                break;
                            case "Active":
                                query = IsSortAsc ? query.OrderBy(p => p.Active) : query.OrderByDescending(p => p.Active);
                                break;
                        }
                        // Substring match on first name, surname or user name; a null or empty
                        // value skips filtering.
                        if (!String.IsNullOrEmpty(SpeedFiltr))
                            query = query.Where(p => p.NameUser.Contains(SpeedFiltr) || p.SurnameUser.Contains(SpeedFiltr) || p.UserName.Contains(SpeedFiltr));

                        CountData = query.Count();

                        // Example: Start 20 and Length 10 return rows 21 to 30 of the filtered,
                        // ordered result.
                        query = query.Skip(Start).Take(Length);

                        m_data = new List<User>();
                        // Enumerating the query runs it against the database inside the using
                        // block, before the context is disposed.
                        foreach (var user in query)
                        {
                            m_data.Add(new User(user));
                        }
                    }

                }
                return m_data;
            }
        }
        public int Length { get; set; }
        public String Order { get; set; }
        public OrderDirs OrderDir { get; set; }

        public String SpeedFiltr { get; set; }

        public int Start { get; set; }

        /// <summary>
        /// Only OrderDirs.asc sorts ascending; any other value sorts descending.
        /// </summary>
        private bool IsSortAsc { get { return OrderDir == OrderDirs.asc; } }
        public Users()
        {
        }

        public class Profile
        {
            [LocalizedDisplayName("CheckPassword")]
            public string CheckPassword { get; set; }
            public int ID { get; set; }
            [Required]
            [LocalizedDisplayName("Name")]
            public string Name { get; set; }
            [LocalizedDisplayName("OldPassword")]
            public string OldPassword { get; set; }
            [LocalizedDisplayName("NewPassword")]
            public string Password { get; set; }
            [Required]
            [LocalizedDisplayName("Surname")]
            public string Surname { get; set; }
            [BikeGuard.Core.Attributes.EmailValid(ErrorMessageResourceType = typeof(ViewRes.Texts), ErrorMessageResourceName = "error_email_valid")]
            [LocalizedDisplayName("Email")]
            public string Email { get; set; }

            /// <summary>
            /// Loads the record of the currently signed-in user by Helper.User.ID; the stored
            /// Password value is copied into the model as well.
            /// </summary>
            public static Profile Get()
            {
                using (bikesEntity model = Helper.GetModel())
                {
                    var user = model.Users.SingleOrDefault(p => p.IDUser == Helper.User.ID);
                    return new Profile { ID = user.IDUser, Name = user.NameUser, Surname = user.SurnameUser, Password = user.Password, Email = user.Email };
                }
            }

            /// <summary>
            /// Updates name, surname and email of the signed-in user, and the password only when a
            /// new one was entered, passing it through GetCryptPassword before storage.
            /// </summary>
            internal void Save()
            {
                Core.Database.Users user;
                using (bikesEntity model = Helper.GetModel())
                {
                    user = model.Users.SingleOrDefault(p => p.IDUser == Helper.User.ID);
                    user.NameUser = Name;
                    user.SurnameUser = Surname;
                    user.Email = Email;
                    if (!String.IsNullOrEmpty(Password))
                    {
                        user.Password = Core.Security.User.GetCryptPassword(Password);
                    }

                    // Runs after the entity was modified but before SaveChanges, so a duplicate
                    // email throws and the edits are discarded along with the disposed context.
                    if ( model.Users.Any(p => p.IDUser !=  user.IDUser && p.Email.Equals(Email, StringComparison.OrdinalIgnoreCase)))
                        throw new ExceptionValidate(ViewRes.Texts.error_email_duplicate_user);


                    model.SaveChanges();
                    // Refreshes the cached current-user data so Helper.User reflects the values
                    // just saved.
                    Helper.User.Reload(); //načítat změněné
                }
                // Reached only after the save succeeded, since any exception above leaves the
                // method first.
                if (!String.IsNullOrEmpty(Password))
                {
                   Log.LogToDb(ELogLevel.INFO, String.Format(ViewRes.Texts.ChangePasswordLog, Name, Surname), Log.EventTypes.Account, null);
                }
            }
        }

        /// <summary>
        /// Built empty or from a Users row; as in User, a null IsAdmin reads as false and an admin
        /// always gets AllowEdit.
        /// </summary>
        public class UserEdit
        {
            public UserEdit()
            {
            }

            public UserEdit(Core.Database.Users data)
                : this()
            {
                ID = data.IDUser;
                Active = data.Active;
                IsAdmin = data.IsAdmin.HasValue && data.IsAdmin.Value;
                AllowEdit = IsAdmin || data.AllowEdit;
                UserName = data.UserName;
                Name = data.NameUser;
                Surname = data.SurnameUser;
                Email = data.Email;
            }

            public bool Active { get; set; }
            public bool AllowEdit { get; set; }
            public int ID { get; set; }
            public bool IsAdmin { get; set; }

            [Required]
            public string Name { get; set; }

            [MaxLength(20)]
            public string Password { get; set; }

            [Required]
            public string Surname { get; set; }

            [Required]
            [MaxLength(20)]
            public string UserName { get; set; }

            [MaxLength(150)]
            [BikeGuard.Core.Attributes.EmailValid]
            public string Email { get; set; }

            /// <summary>
            /// Returns null when no user has the given id, rather than throwing.
            /// </summary>
            public static UserEdit GetByID(int id)
            {
                UserEdit user = null;
                using (var model = Helper.GetModel())
                {
                    var data = model.Users.SingleOrDefault(p => p.IDUser == id);
                    if (data != null)
                        user = new UserEdit(data);
                }

                return user;

            }

            public void Save()
            {
                Core.Database.Users user = null;
                using (bikesEntity model = Helper.GetModel())
                {
                    // A positive ID means updating an existing row; zero or negative means
                    // creating a new account.
                    if (ID > 0)
                    {
                        user = model.Users.SingleOrDefault(p => p.IDUser == ID);
                        // On update only email uniqueness is checked; user name conflicts and
                        // password strength are checked only when creating.
                        if ( model.Users.Any(p => p.IDUser != ID && p.Email.Equals(Email, StringComparison.OrdinalIgnoreCase)))
                            throw new ExceptionValidate(ViewRes.Texts.error_email_duplicate_user);
                        FillValues(user);
                    }
                    else
                    {
                        var userConflict = model.Users.FirstOrDefault(p => p.UserName == UserName);
                        if (userConflict != null)
                            throw new ApplicationException(ViewRes.Texts.err_username_exists);

                        if ( model.Users.Any(p =>  p.Email.Equals(Email, StringComparison.OrdinalIgnoreCase)))
                            throw new ExceptionValidate(ViewRes.Texts.error_email_duplicate_user);

                        // A new account's password must score at least the configured
                        // PasswordStrength from IPasswordAdvisor, or creation stops before
                        // anything is added.
                        if ( Helper.Container.Resolve<IPasswordAdvisor>().CheckStrength(Password) < Helper.Settings.PasswordStrength)
                            throw new ApplicationException(ViewRes.Texts.PasswordWeak);

                        user = new Core.Database.Users {IDUser = ID, Password = Core.Security.User.GetCryptPassword(Password) };
                        FillValues(user);

                        model.Users.Add(user);
                    }

                    model.SaveChanges();
                    // Copies the key the saved entity carries back onto this model, so callers see
                    // the key of the stored row.
                    this.ID = user.IDUser;
                }
            }

            /// <summary>
            /// Sets a new password for any user by id; passing checkPassRule false bypasses the
            /// strength check. The error text joins the PasswordWeak resource with, in brackets,
            /// the resource named PasswordScore_ plus the required level's enum name.
            /// </summary>
            internal static void ChangePassword(int ID, string Password, bool checkPassRule = true)
            {
                using (bikesEntity model = Helper.GetModel())
                {
                    Core.Database.Users user = model.Users.SingleOrDefault(p => p.IDUser == ID);
                    IPasswordAdvisor PassAdvisor = Helper.Container.Resolve<IPasswordAdvisor>();
                    if (checkPassRule && PassAdvisor.CheckStrength(Password) < Helper.Settings.PasswordStrength)
                    {
                        throw new ApplicationException(Helper.GetResource("PasswordWeak") + " (" + Helper.GetResource("PasswordScore_" + Helper.Settings.PasswordStrength.ToString()) + ")");
                    }
                    user.Password = Core.Security.User.GetCryptPassword(Password);
                    model.SaveChanges();
                }
            }

            /// <summary>
            /// Copies every editable field except Password, so updating an existing user never
            /// changes the stored password through this path.
            /// </summary>
            private void FillValues(Core.Database.Users data)
            {
                data.Active = Active;
                data.AllowEdit = AllowEdit;
                data.IsAdmin = IsAdmin;
                data.UserName = UserName;
                data.NameUser = Name;
                data.SurnameUser = Surname;
                data.Email = Email;
            }
        }
    }
}

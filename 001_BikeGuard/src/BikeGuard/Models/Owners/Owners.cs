/*
 * Maps owner records between the Owners table and an editable model. GetByID copies a row into an
 * Owner. CreateDataObject copies the model back onto an existing or new entity without saving.
 * Validate checks that the identity card and birth number are unique among other owners and must
 * run before the save. Firm and Active in the database map to IsFirm and IsActive.
 */
using System;
using System.Linq;
using BikeGuard.Core;
using Database = BikeGuard.Core.Database;

namespace BikeGuard.Models.Owners
{
    public class Owners
    {
        /// <summary>
        /// Majitel kola
        /// </summary>
        public class Owner
        {
            public int? IDOwner { get; set; }
            public string Name { get; set; }
            public string Surname { get; set; }
            public string FirmName { get; set; }
            public bool IsFirm { get; set; }
            public bool IsActive { get; set; }
            public DateTime? DateBirthday { get; set; }
            public string NumberBirthday { get; set; }
            public string IdentityCard { get; set; }
            public string CIN { get; set; }
            public string City { get; set; }
            public string Street { get; set; }
            public string Phone { get; set; }
            public string Email { get; set; }
            public string Zip { get; set; }
            public int? IDCountry { get; set; }

            public Owner()
            {
                // New owners start as active.
                IsActive = true;
            }

            public static Owner GetByID(int id)
            {
                // Returns null when no owner has the ID; the context is disposed before the model
                // is returned.
                using (var db = Helper.GetModel())
                {
                    var data = db.Owners.SingleOrDefault(p => p.IDOwner == id);
                    if (data == null)
                        return null;
                    return new Owner
                    {
                        IDOwner = data.IDOwner,
                        Name = data.Name,
                        Surname = data.Surname,
                        FirmName = data.FirmName,
                        IsFirm = data.Firm,
                        IsActive = data.Active,
                        DateBirthday = data.DateBirthday,
                        NumberBirthday = data.NumberBirthday,
                        IdentityCard = data.IdentityCard,
                        CIN = data.CIN,
                        City = data.City,
                        Street = data.Street,
                        Phone = data.Phone,
                        Email = data.Email,
                        Zip = data.Zip,
                        IDCountry = data.IDCountry,
                    };
                }
            }

            public void CreateDataObject(Database.Owners data)
            {
                // Every editable field is copied, nulls included; IDOwner is not copied, so the
                // key never changes here and SaveChanges is left to the caller.
                data.Name = Name;
                data.Surname = Surname;
                data.FirmName = FirmName;
                data.Firm = IsFirm;
                data.Active = IsActive;
                data.DateBirthday = DateBirthday;
                data.NumberBirthday = NumberBirthday;
                data.IdentityCard = IdentityCard;
                data.CIN = CIN;
                data.City = City;
                data.Street = Street;
                data.Phone = Phone;
                data.Email = Email;
                data.Zip = Zip;
                data.IDCountry = IDCountry;
            }

            /// <summary>
            /// Jiny majitel nesmi mit stejny obcansky prukaz ani rodne cislo
            /// </summary>
            public void Validate(Database.bikesEntity db)
            {
                // A new owner maps to 0, so every existing row counts as another owner.
                var id = IDOwner ?? 0;
                if (!string.IsNullOrEmpty(IdentityCard))
                {
                    // Only the first match is reported; the message shows that owner's name, ID,
                    // card and birth date, with "op" as the last format argument.
                    var other = db.Owners.FirstOrDefault(p => p.IDOwner != id && p.IdentityCard == IdentityCard);
                    if (other != null)
                        throw new ExceptionValidate(string.Format(ViewRes.Texts.err_valid_duplicate_person_op,
                            other.Surname + " " + other.Name, other.IDOwner, IdentityCard, other.DateBirthday, "op"));
                }
                // Empty values are skipped, so any number of owners may lack a card or a birth
                // number.
                if (!string.IsNullOrEmpty(NumberBirthday))
                {
                    // Counts all other owners with the same birth number; the message reports that
                    // count together with this owner's name, not the others'.
                    var count = db.Owners.Count(p => p.IDOwner != id && p.NumberBirthday == NumberBirthday);
                    if (count > 0)
                        throw new ExceptionValidate(string.Format(ViewRes.Texts.err_valid_duplicate_person_rc,
                            count, Surname + " " + Name, NumberBirthday));
                }
            }
        }
    }
}

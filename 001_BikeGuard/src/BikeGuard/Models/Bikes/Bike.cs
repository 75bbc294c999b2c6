/*
 * Maps stored bike rows to editable models and writes them back. Bike holds the fields of one row,
 * and its database constructor also fills display names taken from the owner, the registering
 * user, the state and the type. BikeDetail adds purchase and note fields and a lazily created
 * database context owned by the instance. The owner and state properties are cached on first use,
 * and Save runs validation, create or update, owner, vendor, note, state and photo steps, then one
 * SaveChanges on that same context. BikeDetailPrint loads the same data plus the names of the
 * linked lookup rows, for printing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using BikeGuard.Core;
using BikeGuard.Core.Database;
using BikeGuard.Models.Owners;
using Database = BikeGuard.Core.Database;

namespace BikeGuard.Models.Bikes
{
	public partial class Bikes
	{
		/// <summary>
		/// Flat model of one bike row. Registroval, Majitel, State and Type have protected setters
		/// and are filled only when loading from the database, never from user input.
		/// </summary>
		public class Bike
		{
			public int? ID { get; set; }

			public int IDUser { get; set; }

			[LocalizeRequired]
			[StringLength(50)]
			public string CodeMicro { get; set; }

			/// <summary>
			/// Raw state byte as stored in the row; StateBike reads it as a BikeStates value.
			/// </summary>
			[LocalizeRequired]
			public byte IDState { get; set; }
			[LocalizeRequired]
			public int IDType { get; set; }
			
			[LocalizeRequired]
			[StringLength(50)]
			public string FrameNumber { get; set; }
			[LocalizeRequired]
			public int IDManufacturer { get; set; }
			public int? IDGear { get; set; }
			public int? IDFork { get; set; }
			public byte? IDBrake { get; set; }
			public int? IDVendor { get; set; }
			public int? IDOwner { get; set; }
			[LocalizeRequired]
			public DateTime? RegDate { get; set; }
			public int? YearMade { get; set; }

			public int? RegNumber { get; set; }

			[StringLength(50)]
			public string Color { get; set; }

			public int? IDBikeFrame { get; set; }
			public int? IDBikeSize { get; set; }
			public byte? Gender { get; set; }

			[StringLength(250)]
			public string RegPlace { get; set; }

			public string QrCode { get; set; }
			[StringLength(100)]
			public string TechCondition { get; set; }
			public byte? OwnersCount { get; set; }
			[StringLength(500)]
			public string TechConditionDesc { get; set; }

			/// <summary>
			/// Kept as an enum here but stored as its name: CreateDataObject writes
			/// KindCode.ToString() and loading parses the string back.
			/// </summary>
			[LocalizeRequired]
			public KindCodes KindCode { get; set; }

			[LocalizeRequired]
			[StringLength(30)]
			public string CodeType { get; set; }

			/// <summary>
			/// Plain cast of the byte, so 3 reads as Stolen; a byte outside 1..5 yields an unnamed
			/// enum value rather than an error.
			/// </summary>
			public BikeStates StateBike
			{
				get
				{
					return (BikeStates)IDState;
				}
			}

			public decimal? Width { get; set; }

			[Range(0, 999999)]
			public decimal? Price { get; set; }

			public DateTime? DateCreate { get; set; }


			/// <summary>
			/// Display-only names built when loading: Registroval is "Surname Name" of the
			/// registering user and Majitel is the owner's name or firm name.
			/// </summary>
			public string Registroval { get; protected set; }
			public string Majitel { get; protected set; }
			public string State { get; protected set; }
			public string Type { get; protected set; }

			public StateCentralTypes StateCentral { get; set; }
			public DateTime? DateCentral { get; set; }


			/// <summary>
			/// Translates between the nullable byte and the enum in both directions: a null Gender
			/// reads as None, and setting None stores null, so Female stores 2 but None never
			/// stores 0.
			/// </summary>
			public GenderTypes GenderType
			{
				get
				{
					if (this.Gender == null)
						return GenderTypes.None;
					return (GenderTypes)this.Gender.Value;
				}
				set
				{
					this.Gender = value == GenderTypes.None ? (byte?)null : (byte)value;
				}
			}

			/// <summary>
			/// Resource key is "Kind_" plus the enum member name, e.g. KindCodes.scooter looks up
			/// "Kind_scooter".
			/// </summary>
			public string KindName
			{
				get
				{
					return Helper.GetResource("Kind_" + this.KindCode.ToString());
				}
			}
			public string GuidEditor { get; set; }

			/// <summary>
			/// New models start as kind bike unless the caller or a loader sets another kind.
			/// </summary>
			public Bike()
			{
				KindCode = KindCodes.bike;
			}

			/// <summary>
			/// Copies every column and then reads the navigation rows Owners, Users, BikeStates and
			/// BikeTypes. These must be reachable while the constructor runs, which is why the
			/// callers build Bike inside their using block; a null Owners throws
			/// NullReferenceException.
			/// </summary>
			public Bike(Database.Bikes data)
				: this()
			{
				ID = data.IDBike;
				IDUser = data.IDUser;
				CodeMicro = data.CodeMicroPoint;
				IDState = data.IDBikeState;
				IDType = data.IDBikeType;
				FrameNumber = data.FrameNumber;
				IDManufacturer = data.IDManufacturer;
				IDGear = data.IDGear;
				IDFork = data.IDBikeFork;
				IDBrake = data.IDBikeBrake;
				IDVendor = data.IDVendor;
				IDOwner = data.IDOwner;
				RegDate = data.RegDate;
				YearMade = data.YearMade;
				RegNumber = data.RegNumber;
				Color = data.Color;
				IDBikeFrame = data.IDBikeFrame;
				IDBikeSize = data.IDBikeSize;
				Gender = data.Gender;
				RegPlace = data.RegPlace;
				QrCode = data.QrCode;
				TechCondition = data.TechCondition;
				OwnersCount = data.OwnersCount;
				TechConditionDesc = data.TechConditionDesc;
				CodeType = data.CodeType;
				// Stored byte cast straight to the enum, with no range check.
				StateCentral = (StateCentralTypes)data.StateCentral;
				DateCentral = data.DateCentral;
				KindCode = Helper.ParseEnum<KindCodes>(data.KindCode);
				Width = data.Width;
				Price = data.Price;
				// Firm owners are shown by firm name; private owners as "Surname Name".
				if (data.Owners.Firm == true)
					Majitel = data.Owners.FirmName;
				else
					Majitel = data.Owners.Surname + " " + data.Owners.Name;
				Registroval = data.Users.SurnameUser + " " + data.Users.NameUser;
				State = data.BikeStates.StateText;
				Type = data.BikeTypes.NameType;
			}


			/// <summary>
			/// Needs a saved bike, because ID.Value throws when ID is null. Count() runs its own
			/// query before the loop fetches the rows, so the database is asked twice.
			/// </summary>
			internal string[] GetPhotoIndexes()
			{
				using (var db = Helper.GetModel())
				{
					var result = db.Photos.Where(p => p.IDBike == this.ID.Value).Select(x => x.Index);
					var list = new List<string>(result.Count());
					foreach (var item in result)
					{ list.Add(item); }
					return list.ToArray();
				}
			}

			/// <summary>
			/// Returns anonymous {Index, Note} objects; callers only see object and must read the
			/// members through reflection or serialization.
			/// </summary>
			public List<object> GetPhotoIndexesEx()
			{
				using (var db = Helper.GetModel())
				{
					var result = db.Photos.Where(p => p.IDBike == this.ID.Value).Select(x => new { x.Index, x.Note});
					var list = new List<object>(result.Count());
					foreach (var item in result)
					{ list.Add(new { Index = item.Index, Note=item.Note }); }
					return list;
				}
			}


			/// <summary>
			/// Keyed by photo Index; two photos of one bike with the same Index make Add throw
			/// ArgumentException.
			/// </summary>
			public Dictionary<string, string> GetPhotoIndexesDict()
			{
				using (var db = Helper.GetModel())
				{
					var result = db.Photos.Where(p => p.IDBike == this.ID.Value).Select(x => new { x.Index, x.Note });
					var list = new Dictionary<string, string>(result.Count());
					foreach (var item in result)
						{ list.Add(item.Index, item.Note); } 
					return list;
				}
			}

			/// <summary>
			/// A null or empty code never counts as taken. When idBike is given, that bike's own
			/// row is skipped so re-saving an unchanged code passes; without it, any row with the
			/// code matches.
			/// </summary>
			public static bool IsExistsQrCode(string code, int? idBike)
			{
				if (string.IsNullOrEmpty(code))
					return false;
				using (var db = Helper.GetModel())
				{
					if (idBike != null)
						return db.Bikes.Any(p => p.IDBike != idBike && !string.IsNullOrEmpty(p.QrCode) && p.QrCode == code);
					else
						return db.Bikes.Any(p => p.QrCode == code);
				}
			}


		}


		/// <summary>
		/// Detail model for printing, extended with the names of the linked lookup rows
		/// (manufacturer, gear, fork, brake, frame, size, state).
		/// </summary>
		public class BikeDetailPrint : BikeDetail
		{
			public string ManufacturerName { get; set; }
			public string GearName { get; set; }
			public string ForkName { get; set; }
			public string BrakeName { get; set; }
			public string FrameName { get; set; }
			public string SizeName { get; set; }
			public string StateText { get; set; }

			/// <summary>
			/// Hides BikeDetail.GetByID with new, so only a call through this type fills the names.
			/// It reads one row in a single projection, returns null when the ID is not found, and
			/// unlike the base version does not load DateCreate or the owner's country.
			/// </summary>
			public new static BikeDetailPrint GetByID(int id)
			{
				BikeDetailPrint result = null;
				using (var db = Helper.GetModel())
				{
					var item = (from x in db.Bikes
								where x.IDBike == id
								select new
								{
									x.IDBike,
									x.RegDate,
									x.IDUser,
									x.CodeMicroPoint,
									IDBikeState = x.IDBikeState,
									StateText = x.BikeStates.StateText,
									x.IDBikeType,
									x.FrameNumber,
									x.YearMade,
									x.Condition,
									x.IDManufacturer,
									ManufacturerName = x.Manufacturers.Name,
									x.Color,
									x.IDGear,
									GearName = x.BikeGears.NameGear,
									x.IDBikeFork,
									ForkName = x.BikeForks.NameFork,
									Description = x.Description,
									x.DateBuy,
									x.IDVendor,
									x.Invoice,
									x.Note,
									x.IDOwner,
									x.RegNumber,
									x.IDBikeBrake,
									BrakeName = x.BikeBrakes.BrakeName,
									x.IDBikeFrame,
									FrameName = x.BikeFrames.NameFrame,
									x.IDBikeSize,
									SizeName = x.BikeSizes.NameSize,
									x.Gender,
									x.RegPlace,
									x.QrCode,
									x.TechCondition,
									x.OwnersCount,
									x.TechConditionDesc,
									x.CodeType,
									x.KindCode,
									x.Width,
									x.Price,

									Surname = x.Owners.Surname,
									Name = x.Owners.Name,
									FirmName = x.Owners.FirmName,
									IsFirm=x.Owners.Firm,
									IsActive=x.Owners.Active,
									DateBirthday=x.Owners.DateBirthday,
									NumberBirthday=x.Owners.NumberBirthday,
									IdentityCard=x.Owners.IdentityCard,
									CIN=x.Owners.CIN,
									City=x.Owners.City,
									Street=x.Owners.Street,
									Phone=x.Owners.Phone,
									Email=x.Owners.Email,
									Zip=x.Owners.Zip,
									Vendor = x.IDVendor != null ? (String.IsNullOrEmpty(x.Vendors.Surname) ? x.Vendors.FirmName : (x.Vendors.Surname + " " + x.Vendors.Name)) : null,

									SurnameUser = x.Users.SurnameUser,
									NameUser = x.Users.NameUser,


									NameType = x.BikeTypes.NameType

								}).FirstOrDefault();

					if (item != null)
					{
						result = new BikeDetailPrint();
						result.ID = item.IDBike;
						result.IDUser = item.IDUser;
						result.CodeMicro = item.CodeMicroPoint;
						result.IDState = item.IDBikeState;
						result.StateText = item.StateText;
						result.IDType = item.IDBikeType;
						result.FrameNumber = item.FrameNumber;
						result.IDManufacturer = item.IDManufacturer;
						result.ManufacturerName = item.ManufacturerName;
						result.IDGear = item.IDGear;
						result.GearName = item.GearName;
						result.IDFork = item.IDBikeFork;
						result.ForkName = item.ForkName;
						result.IDVendor = item.IDVendor;
						result.IDOwner = item.IDOwner;
						result.RegDate = item.RegDate;
						result.YearMade = item.YearMade;
						result.RegNumber = item.RegNumber;
						result.Color = item.Color;
						result.Condition = item.Condition;
						result.Description = item.Description;
						result.DateBuy = item.DateBuy;
						result.Invoice = item.Invoice;
						result.Note = item.Note;
						result.IDBrake = item.IDBikeBrake;
						result.BrakeName = item.BrakeName;
						result.IDBikeFrame = item.IDBikeFrame;
						result.FrameName = item.FrameName;
						result.IDBikeSize = item.IDBikeSize;
						result.SizeName = item.SizeName;
						result.Gender = item.Gender;
						result.RegPlace = item.RegPlace;
						result.QrCode = item.QrCode;
						result.TechCondition = item.TechCondition;
						result.OwnersCount = item.OwnersCount;
						result.TechConditionDesc = item.TechConditionDesc;
						result.CodeType = item.CodeType;
						result.KindCode = Helper.ParseEnum<KindCodes>(item.KindCode);
						result.Width = item.Width;
						result.Price = item.Price;
						result.Vendor = item.Vendor;


						// Filling the cached owner here means OwnerBike later returns this object
						// instead of querying the owner again.
						result.m_ownerBike = new Owners.Owners.Owner();
						result.m_ownerBike.IDOwner=item.IDOwner;
						result.m_ownerBike.Name = item.Name;
						result.m_ownerBike.Surname = item.Surname;
						result.m_ownerBike.FirmName = item.FirmName;
						result.m_ownerBike.IsFirm = item.IsFirm;
						result.m_ownerBike.IsActive = item.IsActive;
						result.m_ownerBike.DateBirthday = item.DateBirthday;
						result.m_ownerBike.NumberBirthday = item.NumberBirthday;
						result.m_ownerBike.IdentityCard = item.IdentityCard;
						result.m_ownerBike.CIN = item.CIN;
						result.m_ownerBike.City = item.City;
						result.m_ownerBike.Street = item.Street;
						result.m_ownerBike.Phone = item.Phone;
						result.m_ownerBike.Email = item.Email;
						result.m_ownerBike.Zip = item.Zip;

						result.Majitel = item.IsFirm ? item.FirmName : item.Surname + " " + item.Name;
						result.Registroval = item.SurnameUser + " " + item.NameUser;
						result.Type = item.NameType;

						// Loaded with the method's short-lived context and cached in
						// m_stateProperties so StateProperties does not query again;
						// SingleOrDefault throws if a bike has more than one state row.
						var state = db.StateProps.SingleOrDefault(p => p.IDBike == result.ID);
						if (state != null)
							result.m_stateProperties = new StateProp(state);
						else
							result.m_stateProperties = new StateProp();
					}
				}
				return result;
			}

		}

		/// <summary>
		/// Detail kola
		/// </summary>
		public class BikeDetail:Bike, IDisposable
		{
			/// <summary>
			/// Purchase and free-text fields kept only on the detail model; the list model Bike
			/// does not load them.
			/// </summary>
			[StringLength(2000)]
			public string Condition { get; set; }
			public string Description { get; set; }
			public DateTime? DateBuy { get; set; }
			
			[StringLength(40)]
			public string Invoice { get; set; }

			[StringLength(1000)]
			public string Note { get; set; }
			public string Vendor { get; set; }
			/// <summary>
			/// Must be assigned before Save(ItemImages, ...), which always calls it, before
			/// LoadPhotos, and before Save(List&lt;byte[]&gt;) with at least one photo; otherwise
			/// these throw NullReferenceException.
			/// </summary>
			public IImageManager ImgManager { get; set; }


			# region Private members
			/// <summary>
			/// Set once Dispose has run, so a second Dispose call does nothing.
			/// </summary>
			private bool disposed;
			/// <summary>
			/// Context created on first access to db and owned by this instance; every lazy load
			/// and both Save overloads use it, so the entities they touch are tracked by the
			/// context that calls SaveChanges.
			/// </summary>
			private Database.bikesEntity dbModel;
			# endregion Private members

			# region Public and protected members
			/// <summary>
			/// Dispose releases the context right away, and SuppressFinalize stops the finalizer
			/// from running a second time afterwards.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this); // <-- zabránění volání destruktoru (Finalize), 
				// protože toto je funkce která ho nahrazuje
			}

			/// <summary>
			/// With disposing false (finalizer path) the context is left alone, since it may
			/// already have been finalized itself; only the flag is set.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (!this.disposed)
				{
					if (disposing && dbModel != null)
					{
						dbModel.Dispose();
					}

					disposed = true;
				}
			}


			~BikeDetail() // <-- destruktor, (Finalize)
			{
				Dispose(false);
			}



			/// <summary>
			/// Lazily creates the instance context on first use; all later calls return the same
			/// one until the object is disposed.
			/// </summary>
			protected Database.bikesEntity db
			{
				get
				{
					if (dbModel == null)
						dbModel = Core.Helper.GetModel();
					return dbModel;
				}
			}
			# endregion Public and protected members


			/// <summary>
			/// Owner cache; protected internal so the GetByID loaders can fill it from their
			/// projection.
			/// </summary>
			protected internal Owners.Owners.Owner m_ownerBike = null;

			/// <summary>
			/// With no cached owner, a positive IDOwner loads that owner; a null or non-positive
			/// IDOwner gives a new empty Owner, since a null in the lifted &gt; comparison is
			/// false.
			/// </summary>
			public Owners.Owners.Owner OwnerBike
			{
				get
				{
					if (m_ownerBike == null)
					{
						if (this.IDOwner > 0)
							m_ownerBike = Owners.Owners.Owner.GetByID(this.IDOwner.Value);
						else
							m_ownerBike = new Owners.Owners.Owner();
					}
					return m_ownerBike;
				}
			}

			public BikeDetail()
			{
			}

			/// <summary>
			/// State-properties cache; ClearStateProperties sets it to null so the next
			/// StateProperties read queries again.
			/// </summary>
			protected internal StateProp m_stateProperties = null;
			public void ClearStateProperties()
			{
				m_stateProperties = null;
			}
			/// <summary>
			/// Queries through the instance context, not a using block, so the loaded row stays
			/// tracked by the context that Save later uses; with no row it returns an empty
			/// StateProp.
			/// </summary>
			public StateProp StateProperties
			{
				get
				{
					if (m_stateProperties == null)
					{
						var foundState = db.StateProps.SingleOrDefault(p => p.IDBike == this.ID);
						if (foundState != null)
							m_stateProperties = new StateProp(foundState);
						else
							m_stateProperties = new StateProp();
					}
					return m_stateProperties;
				}
			}

			/// <summary>
			/// Předá objekt kola podle jeho ID
			/// </summary>
			/// <param name="id"></param>
			/// <returns></returns>
			public static BikeDetail GetByID(int id)
			{
				// Loads one bike with owner, vendor display text, user and type names in a single
				// projection query; returns null when the ID does not exist.
				BikeDetail result = null;
				using (var db = Helper.GetModel())
				{
					var item = (from x in db.Bikes
								where x.IDBike == id
								select new
								{
									x.IDBike,
									x.RegDate,
									x.IDUser,
									x.CodeMicroPoint,
									x.IDBikeState,
									x.IDBikeType,
									x.FrameNumber,
									x.YearMade,
									x.Condition,
									x.IDManufacturer,
									x.Color,
									x.IDGear,
									x.IDBikeFork,
									Description = x.Description,
									x.DateBuy,
									x.IDVendor,
									x.Invoice,
									x.Note,
									x.IDOwner,
									x.RegNumber,
									x.IDBikeBrake,
									x.IDBikeFrame,
									x.IDBikeSize,
									x.Gender,
									x.RegPlace,
									x.QrCode,
									x.TechCondition,
									x.OwnersCount,
									x.TechConditionDesc,
									x.CodeType,
									x.KindCode,
									x.Width,
									x.Price,
									x.DateCreate,


									Surname = x.Owners.Surname,
									Name = x.Owners.Name,
									FirmName = x.Owners.FirmName,
									IsFirm=x.Owners.Firm,
									IsActive=x.Owners.Active,
									DateBirthday=x.Owners.DateBirthday,
									NumberBirthday=x.Owners.NumberBirthday,
									IdentityCard=x.Owners.IdentityCard,
									CIN=x.Owners.CIN,
									City=x.Owners.City,
									Street=x.Owners.Street,
									Phone=x.Owners.Phone,
									Email=x.Owners.Email,
									Zip=x.Owners.Zip,
									Country = x.Owners.IDCountry,
									Vendor = x.IDVendor != null ? (String.IsNullOrEmpty(x.Vendors.Surname) ? x.Vendors.FirmName : (x.Vendors.Surname + " " + x.Vendors.Name)) : null,

									SurnameUser = x.Users.SurnameUser,
									NameUser = x.Users.NameUser,
									NameType = x.BikeTypes.NameType
								}).FirstOrDefault();

					// Only a found row is mapped; the vendor text is "Surname Name", or the firm
					// name when the vendor has no surname, or null with no vendor.
					if (item != null)
					{
						result = new BikeDetail();
						result.ID = item.IDBike;
						result.IDUser = item.IDUser;
						result.CodeMicro = item.CodeMicroPoint;
						result.IDState = item.IDBikeState;
						result.IDType = item.IDBikeType;
						result.FrameNumber = item.FrameNumber;
						result.IDManufacturer = item.IDManufacturer;
						result.IDGear = item.IDGear;
						result.IDFork = item.IDBikeFork;
						result.IDVendor = item.IDVendor;
						result.IDOwner = item.IDOwner;
						result.RegDate = item.RegDate;
						result.YearMade = item.YearMade;
						result.RegNumber = item.RegNumber;
						result.Color = item.Color;
						result.Condition = item.Condition;
						result.Description = item.Description;
						result.DateBuy = item.DateBuy;
						result.Invoice = item.Invoice;
						result.Note = item.Note;
						result.IDBrake = item.IDBikeBrake;
						result.IDBikeFrame = item.IDBikeFrame;
						result.IDBikeSize = item.IDBikeSize;
						result.Gender = item.Gender;
						result.RegPlace = item.RegPlace;
						result.QrCode = item.QrCode;
						result.TechCondition = item.TechCondition;
						result.OwnersCount = item.OwnersCount;
						result.TechConditionDesc = item.TechConditionDesc;
						result.CodeType = item.CodeType;
						result.KindCode = Helper.ParseEnum<KindCodes>(item.KindCode);
						result.Width = item.Width;
						result.Price = item.Price;
						result.DateCreate = item.DateCreate;
						result.Vendor = item.Vendor;


						// The owner is filled from the projection, including IDCountry, so
						// OwnerBike needs no further query.
						result.m_ownerBike = new Owners.Owners.Owner();
						result.m_ownerBike.IDOwner=item.IDOwner;
						result.m_ownerBike.Name = item.Name;
						result.m_ownerBike.Surname = item.Surname;
						result.m_ownerBike.FirmName = item.FirmName;
						result.m_ownerBike.IsFirm = item.IsFirm;
						result.m_ownerBike.IsActive = item.IsActive;
						result.m_ownerBike.DateBirthday = item.DateBirthday;
						result.m_ownerBike.NumberBirthday = item.NumberBirthday;
						result.m_ownerBike.IdentityCard = item.IdentityCard;
						result.m_ownerBike.CIN = item.CIN;
						result.m_ownerBike.City = item.City;
						result.m_ownerBike.Street = item.Street;
						result.m_ownerBike.Phone = item.Phone;
						result.m_ownerBike.Email = item.Email;
						result.m_ownerBike.Zip = item.Zip;
						result.m_ownerBike.IDCountry = item.Country;

						result.Majitel = item.IsFirm ? item.FirmName : item.Surname + " " + item.Name;
						result.Registroval = item.SurnameUser + " " + item.NameUser;
						result.Type = item.NameType;

						var state = db.StateProps.SingleOrDefault(p => p.IDBike == result.ID);
						if (state != null)
							result.m_stateProperties = new StateProp(state);
						else
							result.m_stateProperties = new StateProp();
					}
				}
				return result;
			}

			/// <summary>
			/// With null it builds a new row and sets IDUser, RegNumber and DateCreate, which are
			/// set only here and never overwritten on update. RegNumber.Value throws if RegNumber
			/// is null, so CreateBikeData assigns a number first. The remaining fields are copied
			/// in both cases.
			/// </summary>
			private Database.Bikes CreateDataObject(Database.Bikes data=null)
			{
				if (data == null)
				{
					data = new Database.Bikes();
					data.IDUser = this.IDUser;
					data.RegNumber = this.RegNumber.Value;
					data.DateCreate = DateTime.Now; 
				}
				// A missing registration date falls back to today's date with no time part.
				data.RegDate = RegDate.HasValue ? RegDate.Value : DateTime.Now.Date;
				data.CodeMicroPoint = this.CodeMicro;
				data.IDBikeState = this.IDState;
				data.IDBikeType = this.IDType;
				data.FrameNumber = this.FrameNumber;
				data.YearMade = this.YearMade;
				data.Condition = this.Condition;
				data.IDManufacturer = this.IDManufacturer;
				data.Color = this.Color;
				data.IDGear = this.IDGear;
				data.IDBikeFork = this.IDFork;
				data.Description = this.Description;
				data.DateBuy = this.DateBuy;
				data.IDVendor = this.IDVendor;
				data.Invoice = this.Invoice;
				data.Note = this.Note;
				data.IDBikeBrake = this.IDBrake;
				data.IDBikeFrame = this.IDBikeFrame;
				data.IDBikeSize = this.IDBikeSize;
				data.Gender = this.Gender;
				data.RegPlace = this.RegPlace;
				data.QrCode = this.QrCode;
				data.TechCondition = this.TechCondition;
				data.OwnersCount = this.OwnersCount;
				data.TechConditionDesc = this.TechConditionDesc;
				data.CodeType = this.CodeType;
				// Stored as the member name, e.g. KindCodes.wheel becomes "wheel".
				data.KindCode = this.KindCode.ToString();
				data.Width = this.Width;
				data.Price = this.Price;
				return data;
			}

			/// <summary>
			/// Collects error texts and throws them as one ApplicationException joined by
			/// "&lt;br/&gt;". An empty frame number skips the check.
			/// </summary>
			private void Validate(Database.bikesEntity db)
			{
				//čísla rámů musí být unikátní
				List<string> failItems = new List<string>();
				if (!string.IsNullOrEmpty(FrameNumber))
				{
					var findItem = db.Bikes.FirstOrDefault(p => p.FrameNumber == FrameNumber);
					// A match counts as a duplicate only when it is another bike; for a new bike
					// ID is null, so any match fails. The message ends with the other bike's
					// RegNumber in brackets.
					if (findItem != null)
						if (findItem.IDBike != ID)
							failItems.Add(ViewRes.Texts.error_framenumber_duplicate + "["+findItem.RegNumber.ToString()+"]");
				}
				if (failItems.Count > 0)
				{
					throw new ApplicationException(String.Join("<br/>", failItems.ToArray()));
				}
			}

			/// <summary>
			/// Both validations run before any entity is created or changed, so a thrown error
			/// leaves the context unmodified. ID null or &lt;= 0 means insert, otherwise update.
			/// Every change is written by the single SaveChanges, and after it ID is read back from
			/// the saved row.
			/// </summary>
			internal void Save(ImageUploadCache.ItemImages photos = null, string[] notePhotos=null)
			{
				Validate(db);
				OwnerBike.Validate(db);
				Database.Bikes data = (ID == null || ID <= 0) ? CreateBikeData() : UpdateBikeData();

				// Writes the owner fields onto the owner row that CreateBikeData or UpdateBikeData
				// just attached to data.
				OwnerBike.CreateDataObject(data.Owners);
				CreateVendorData(data);
				PhotosSaveNote(notePhotos, data);
				// Reading StateProperties here may load the existing row through the same context.
				StatePropSaveData(StateProperties, data);
				ImgManager.PhotosSaveData(photos, data, db);
				db.SaveChanges();
				ID = data.IDBike;
			}

			/// <summary>
			/// Variant for raw photo bytes: it saves no photo notes and no state properties.
			/// </summary>
			internal void Save(List<byte[]> photos)
			{
				Validate(db);
				OwnerBike.Validate(db);
				Database.Bikes data = (ID == null || ID <= 0) ? CreateBikeData() : UpdateBikeData();

				OwnerBike.CreateDataObject(data.Owners);
				CreateVendorData(data);	
				PhotosSaveData(photos, data);
				db.SaveChanges();
				ID = data.IDBike;
			}




			/// <summary>
			/// Runs only when no existing vendor was chosen and free text was typed; a new vendor
			/// row is then created. The text is split on spaces and commas, the first token becomes
			/// the surname and the rest the name. "Cycle, Shop" splits into "Cycle", "" and "Shop",
			/// which gives surname "Cycle" and name "Shop". A single token gets the not_specified
			/// text as its name.
			/// </summary>
			private void CreateVendorData(Database.Bikes data)
			{
				if (this.IDVendor == null)
				{
					if (!string.IsNullOrEmpty(this.Vendor))
					{
						Database.Owners vendor = new Database.Owners();
						var items = this.Vendor.Split(' ', ',');
						if (items.Length > 1)
						{
							vendor.Surname = items[0];
							// Blanks the first token so the join and Trim leave only the remaining
							// tokens for the name.
							items[0] = " ";
							vendor.Name = string.Join(" ", items).Trim();
						}
						else
						{
							vendor.Surname = items[0];
							vendor.Name = ViewRes.Texts.not_specified;
						}
						data.Vendors = vendor;
					}
				}
			}

			/// <summary>
			/// Writes state details only when Reported has a value. A null IDStateProp adds a new
			/// row stamped with the current user; otherwise the existing row is looked up among
			/// this bike's state rows. DateEvent must have a value whenever Reported does, because
			/// its .Value is read.
			/// </summary>
			private static void StatePropSaveData(StateProp stateProp, Database.Bikes data)
			{
				if (stateProp != null)
				{
					if (stateProp.Reported != null)
					{
						Database.StateProps foundState = null;
						if (stateProp.IDStateProp == null)
						{
							foundState = new Database.StateProps();
							data.StateProps.Add(foundState);
							foundState.IDuser = Helper.User.ID;
						}
						else
							foundState = data.StateProps.SingleOrDefault(p => p.IDStateProp == (int)stateProp.IDStateProp);

						foundState.Desc = stateProp.DescState;
						foundState.Place = stateProp.PlaceState;
						foundState.DateEvent = stateProp.DateEvent.Value;
						foundState.Reported = stateProp.Reported.Value;
						foundState.RegToPolice = stateProp.RegToPolice;
					}
				}
			}

			/// <summary>
			/// Uloží aktualizaci photnotes
			/// </summary>
			/// <param name="notePhotos"></param>
			/// <param name="data"></param>
			private static void PhotosSaveNote(string[] notePhotos, Database.Bikes data)
			{
				if (notePhotos != null)
				{
					for (int ii = 0; ii < notePhotos.Length; ii++)
					{
						string index = ii.ToString();
						var photoItem = data.Photos.SingleOrDefault(p => p.Index == index);
						if (photoItem != null)
						{
							if (string.IsNullOrEmpty(notePhotos[ii]))
								photoItem.Note = null;
							else
								photoItem.Note = notePhotos[ii];
						}
					}
				}
			}

			private void PhotosSaveData(List<byte[]> photos, Database.Bikes data)
			{
				if (photos != null && photos.Count > 0)
				{
					// The next index is the highest numeric index plus one, or 0 with no photos;
					// indexes "0", "1", "4" give 5. A non-numeric index makes int.Parse throw.
					int index = data.Photos.Select(p => int.Parse(p.Index) + 1).DefaultIfEmpty(0).Max();
					foreach (var item in photos)
					{
						Database.Photos photo = new Database.Photos();
						photo.Index = (index++).ToString();
						// Every photo added here gets the same fixed content type, whatever the
						// bytes are.
						photo.ContentType = "image/jpg";
						ImgManager.SetDataPhoto(item, photo);
						data.Photos.Add(photo);
					}
				}
			}

			/// <summary>
			/// Without a given RegNumber it takes the highest stored number plus one. On an empty
			/// table Max throws InvalidOperationException, which is logged and replaced by 1.
			/// </summary>
			private Database.Bikes CreateBikeData()
			{
				if (RegNumber == null)
				{
					int newRegNumber = 0;
					try
					{
						newRegNumber = db.Bikes.Max(p => p.RegNumber) + 1;
					}
					catch (InvalidOperationException ex)
					{
						newRegNumber = 1;
						Log.WriteError(ex, "Save new regnumber");
					}
					RegNumber = newRegNumber;
				}
				if (RegDate == null)
					RegDate = DateTime.Now;

				// New rows always record the logged-in user, not any IDUser set by the caller.
				IDUser = Helper.User.ID;
				Database.Bikes data = this.CreateDataObject(null);
				db.Bikes.Add(data);
				// Attaches the chosen existing owner (Single throws if that ID is missing) or a
				// new empty owner row, which OwnerBike.CreateDataObject then fills in Save.
				data.Owners = (this.IDOwner != null) ? db.Owners.Single(p => p.IDOwner == this.IDOwner.Value) : new Database.Owners();

				return data;
			}

			/// <summary>
			/// Aktualizuje predmet v databazi a pripravi ho na ulozeni
			/// </summary>
			/// <returns>new Database.Bikes()</returns>
			private Database.Bikes UpdateBikeData()
			{
				// Loads the tracked row so CreateDataObject updates it in place instead of
				// building a new one.
				Database.Bikes data = db.Bikes.SingleOrDefault(p => p.IDBike == this.ID.Value);
				data = CreateDataObject(data);
				data.Owners = IDOwner != null ? db.Owners.Single(p => p.IDOwner == this.IDOwner.Value) : new Database.Owners();
				// Any edit resets the central sync state to NoSync.
				data.StateCentral = (byte)StateCentralTypes.NoSync;
				return data;
			}

			/// <summary>
			/// Soft delete: only the state changes to Deleted, which Bikes.Data hides from
			/// non-admin users. An unknown ID does nothing.
			/// </summary>
			internal static void Delete(int id)
			{
				using (var db = Helper.GetModel())
				{
					var item = db.Bikes.SingleOrDefault(p => p.IDBike == id);
					if (item != null)
					{
						item.IDBikeState = (int)BikeStates.Deleted;
						db.SaveChanges();
					}
				}
			}

			/// <summary>
			/// Removes the row itself; an unknown ID does nothing.
			/// </summary>
			internal static void DeleteFull(int id)
			{
				using (var db = Helper.GetModel())
				{
					var item = db.Bikes.SingleOrDefault(p => p.IDBike == id);
					if (item != null)
					{
						db.Bikes.Remove(item);
						db.SaveChanges();
					}
				}
			}

			/// <summary>
			/// Získání fotek z databáze
			/// </summary>
			/// <returns></returns>
			public List<Photo> LoadPhotos()
			{
				// Uses its own short-lived context; the picture bytes come from ImgManager by bike
				// ID and photo index rather than from the row, and the returned content type is
				// discarded.
				List<Photo> photos = new List<Photo>();
				using (var db = Helper.GetModel())
				{  
					string ct;
					foreach (var itm in db.Photos.Where(p => p.IDBike == this.ID.Value))
					{
						Photo p = new Photo(itm);
						p.Data =this.ImgManager.GetFullImage(ID.Value, itm.Index, out ct);
						photos.Add(p);
					}
				}
				return photos;
			}
		}

	}
}

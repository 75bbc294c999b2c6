/*
 * Serves a paged, sorted and filtered bike list and a set of static queries over bikes. A caller
 * sets the paging, ordering and filter properties, then reads Data, which builds one query, counts
 * the matches, applies paging and caches the resulting Bike objects. CountData reads Data first,
 * so it returns the total before paging. The static methods each open their own context to issue
 * registration numbers, return photos, update sync state and compute statistics. The enums here
 * define the codes stored in the bike rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using BikeGuard.Core;
using BikeGuard.Core.Database;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Database = BikeGuard.Core.Database;

namespace BikeGuard.Models.Bikes
{
	/// <summary>
	/// For Ajax list of bike
	/// </summary>
	public partial class Bikes : BaseModel, IDataTableParams
	{
		/// <summary>
		/// Load all kind of bikes
		/// </summary>
		/// <returns></returns>
		public static List<KindCodes> LoadKindCodes()
		{
			// Converts each stored kind string to the enum through Helper.ParseEnum.
			List<KindCodes> results = new List<KindCodes>();
			using (var db = Helper.GetModel())
			{
				foreach (var item in db.KindCodes)
				{
					results.Add(Helper.ParseEnum<KindCodes>(item.KindCode));
				}
			}
			return results;
		}

		/// <summary>
		/// List of all aviability öaces for registration
		/// </summary>
		/// <param name="contains"></param>
		/// <returns></returns>
		public static List<string> RegPlacesLoad(string contains = null)
		{
			// Returns the distinct places sorted alphabetically, optionally limited to those
			// containing the given text; without a filter, bikes with no place add a null entry.
			List<string> results = new List<string>();
			using (var db = Helper.GetModel())
			{
				var query = db.Bikes.Select(p => new { p.RegPlace });

				if (!string.IsNullOrEmpty(contains))
					query = query.Where(p => p.RegPlace.Contains(contains));
				query = query.Distinct();
				foreach (var item in query.OrderBy(p => p.RegPlace))
				{
					results.Add(item.RegPlace);
				}
			}
			return results;
		}

		public Bikes()
		{
		}

		#region properties
		public OrderDirs OrderDir { get; set; }

		/// <summary>
		/// Number of rows skipped before the page starts; Length is the page size, and both are
		/// ignored when PagingDisable is set.
		/// </summary>
		public int Start { get; set; }

		public int Length { get; set; }

		/// <summary>
		/// Paging can be disable optional.Default enabled
		/// </summary>
		public bool PagingDisable { get; set; }

		[DefaultValue(null)]
		public string City { get; set; }

		[DefaultValue(null)]
		public string OwnerName { get; set; }

		[DefaultValue(null)]
		public string NumberBirthday { get; set; }

		[DefaultValue(null)]
		public byte? State { get; set; }

		/// <summary>
		/// State for central puclishing
		/// </summary>
		[DefaultValue(null)]
		public String StateCentral { get; set; }

		[DefaultValue(null)]
		public int? Typ { get; set; }

		[DefaultValue(null)]
		public string MicroCode { get; set; }

		public bool FirstLoad { get; set; }

		[DefaultValue(null)]
		public DateTime? RegDateFrom { get; set; }

		[DefaultValue(null)]
		public DateTime? RegDateTo { get; set; }

		public string KindCode { get; set; }

		[DefaultValue(null)]
		public string SpeedFiltr { get; set; }

		public string Order { get; set; }

		/// <summary>
		/// -1 means not counted yet; the Data query replaces it with the total number of matches
		/// before paging.
		/// </summary>
		private int m_CountData = -1;
		[XmlIgnore]
		public int CountData
		{
			get
			{
				// Evaluating Data runs the query when needed, which sets m_CountData before it is
				// read. With 57 matches, Start 20 and Length 10, Data holds 10 bikes and CountData
				// is 57.
				if (m_CountData < 0)
					m_CountData = Data == null ? 0 : m_CountData;
				return m_CountData;
			}
		}

		private bool IsSortAsc
		{
			get { return OrderDir == OrderDirs.asc; }
		}

		/// <summary>
		/// Cached list: once Data has been read, later changes to filters or paging have no effect
		/// on this instance.
		/// </summary>
		List<Bike> m_data;
		[XmlIgnore]
		public List<Bike> Data
		{
			get
			{
				if (m_data == null)
					using (var db = Helper.GetModel())
					{
						// Default order is newest registration number first; a null or unknown
						// Order falls to the default case with the same order.
						IQueryable<Database.Bikes> _bikes = db.Bikes.OrderByDescending(p => p.RegNumber);
						switch (Order)
						{
							case "RegNumber":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.RegNumber) : _bikes.OrderByDescending(p => p.RegNumber);
								break;
							case "State":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.BikeStates.StateText) : _bikes.OrderByDescending(p => p.BikeStates.StateText);
								break;
							case "Gender":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.Gender) : _bikes.OrderByDescending(p => p.Gender);
								break;
							case "RegDate":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.RegDate) : _bikes.OrderByDescending(p => p.RegDate);
								break;
							case "Registroval":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.Users.SurnameUser) : _bikes.OrderByDescending(p => p.Users.SurnameUser);
								break;
							case "CodeMicro":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.CodeMicroPoint) : _bikes.OrderByDescending(p => p.CodeMicroPoint);
								break;
							case "Type":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.BikeTypes.NameType) : _bikes.OrderByDescending(p => p.BikeTypes.NameType);
								break;
							case "Color":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.Color) : _bikes.OrderByDescending(p => p.Color);
								break;
							case "Majitel":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.Owners.Surname) : _bikes.OrderByDescending(p => p.Owners.Surname);
								break;
							case "Price":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.Price) : _bikes.OrderByDescending(p => p.Price);
								break;
							case "FrameNumber":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.FrameNumber) : _bikes.OrderByDescending(p => p.FrameNumber);
								break;
							case "KindCode":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.KindCode) : _bikes.OrderByDescending(p => p.KindCode);
								break;
							// Sorts by owner surname, the same as "Majitel".
							case "SimpleCol":
								_bikes = IsSortAsc ? _bikes.OrderBy(p => p.Owners.Surname) : _bikes.OrderByDescending(p => p.Owners.Surname);
								break;
							default:
								_bikes = _bikes.OrderByDescending(p => p.RegNumber);
								break;
						}
						//filtr
						//state
						if (State != null)
							_bikes = _bikes.Where(p => p.IDBikeState == State.Value);
						//Typ
						if (Typ != null)
							_bikes = _bikes.Where(p => p.IDBikeType == Typ.Value);

						if (!string.IsNullOrEmpty(MicroCode))
							_bikes = _bikes.Where(p => p.CodeMicroPoint == MicroCode);
						if (RegDateFrom != null)
						{
							DateTime dt = RegDateFrom.Value.Date;
							_bikes = _bikes.Where(p => p.RegDate >= dt);
						}
						if (RegDateTo != null)
						{
							// Stretches the end to the day's last millisecond so bikes registered
							// at any time on that day are included.
							DateTime dt = RegDateTo.Value.Date.AddDays(1).AddMilliseconds(-1);
							_bikes = _bikes.Where(p => p.RegDate <= dt);
						}

						if (!string.IsNullOrEmpty(KindCode))
							_bikes = _bikes.Where(p => p.KindCode == KindCode);

						if (!string.IsNullOrEmpty(StateCentral))
						{
							// Filter text is the enum member name, e.g. "SyncWaiting" selects rows
							// with stored value 2.
							var exportState = (byte)Helper.ParseEnum<StateCentralTypes>(StateCentral);
							_bikes = _bikes.Where(p => p.StateCentral == exportState);
						}

						if (!string.IsNullOrEmpty(SpeedFiltr))
						{
							// Quick search: a bike matches if the text occurs in any of these
							// owner or bike fields.
							_bikes = _bikes.Where(p => p.Owners.Surname.Contains(SpeedFiltr) || p.Owners.Name.Contains(SpeedFiltr) ||
								p.Owners.City.Contains(SpeedFiltr) || p.Owners.IdentityCard.Contains(SpeedFiltr) || p.CodeMicroPoint.Contains(SpeedFiltr) ||
								p.FrameNumber.Contains(SpeedFiltr) || p.Color.Contains(SpeedFiltr) || p.Manufacturers.Name.Contains(SpeedFiltr));
						}

						// Non-admin users never see soft-deleted bikes, in either the list or the
						// count.
						if (!Helper.User.IsAdmin)
							_bikes = _bikes.Where(p => p.IDBikeState != (int)BikeStates.Deleted);

						// Counted after all filters but before Skip/Take, so the count covers
						// every page.
						m_CountData = _bikes.Count();

						if (!PagingDisable)
							_bikes = _bikes.Skip(Start).Take(Length);

						m_data = new List<Bike>();
						foreach (Database.Bikes item in _bikes)
						{
							// Built while the context is still open, since the Bike constructor
							// reads related rows.
							m_data.Add(new Bike(item));
						}

					}


				return m_data;
			}
		}
		#endregion properties

		/// <summary>
		/// Reports only the quick-search filter, not the other filters.
		/// </summary>
		public bool IsFiltrActivate()
		{
			return !string.IsNullOrEmpty(SpeedFiltr);
		}

		/// <summary>
		/// Předá objekt kola podle jeho ID
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static Bike GetByID(int id)
		{
			using (var db = Helper.GetModel())
			{
				var foundItem = db.Bikes.SingleOrDefault(p => p.IDBike == id);
				if (foundItem == null)
					return null;

				return new Bike(foundItem);
			}
		}

		/// <summary>
		/// Bulk update for the given IDs; IDs with no row are ignored, and everything is written in
		/// one SaveChanges.
		/// </summary>
		public static void ChangeStateCentral(int[] idBikes, StateCentralTypes state)
		{
			using (var db = Helper.GetModel())
			{
				foreach (var item in db.Bikes.Where(p => idBikes.Contains(p.IDBike)))
				{
					item.StateCentral = (byte)state;
				}
				db.SaveChanges();
			}
		}

		/// <summary>
		/// Generates new regnumber form database
		/// </summary>
		/// <returns></returns>
		public static int GetNewRegNumber()
		{
			using (var db = Helper.GetModel())
			{
				int newRegNumber = 0;
				try
				{
					newRegNumber = db.Bikes.Max(p => p.RegNumber);
				}
				catch (InvalidOperationException ex)
				{
					Log.WriteError(ex, "New regnumber");
				}
				// On an empty table Max throws, the error is logged, and the result is 0 + 1 = 1.
				return ++newRegNumber;

			}
		}


		/// <summary>
		/// Returns photoimage for exits an activ bike
		/// </summary>
		/// <param name="idBike"></param>
		/// <param name="buff"></param>
		/// <param name="contentType"></param>
		/// <returns></returns>
		public static bool GetFirstImage(int idBike, out byte[] buff, out string contentType)
		{
			buff = null;
			contentType = null;
			var result = false;
			using (var db = Helper.GetModel())
			{
				// "First" means lowest Index in text order, so "10" comes before "2".
				var foundItem = db.Photos.OrderBy(p => p.Index).FirstOrDefault(p => p.IDBike == idBike);
				if (foundItem != null)
				{
					contentType = foundItem.ContentType;
					buff = foundItem.Data;
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns photoimage for exits an activ bike
		/// </summary>
		/// <param name="idBike"></param>
		/// <param name="index"></param>
		/// <param name="buff"></param>
		/// <param name="contentType"></param>
		/// <returns></returns>
		public static bool GetImage(int idBike, string index, out byte[] buff, out string contentType)
		{
			buff = null;
			contentType = null;
			var result = false;
			using (var db = Helper.GetModel())
			{
				// Exact lookup by bike and index; false with null outputs when not found, and
				// SingleOrDefault throws if two photos share the index.
				var foundItem = db.Photos.SingleOrDefault(p => p.IDBike == idBike && p.Index == index);
				if (foundItem != null)
				{
					contentType = foundItem.ContentType;
					buff = foundItem.Data;
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Return Dictionary by States 
		/// </summary>
		/// <returns></returns>
		public static Dictionary<string, int> GetStatistika()
		{
			var result = new Dictionary<string, int>();
			using (var db = Helper.GetModel())
			{
				// Runs one count query per state; keys are the resource texts for the enum names,
				// e.g. state 3 looks up "Stolen".
				foreach (Database.BikeStates state in db.BikeStates)
				{
					var suma = db.Bikes.Where(p => p.IDBikeState == state.IDBikeState).Count();
					BikeStates st = (BikeStates)state.IDBikeState;
					result.Add(Helper.GetResource(st.ToString()), suma);
				}

			}
			return result;
		}

		/// <summary>
		/// Return Dictionary from 8 kind of bike and their sums
		/// </summary>
		/// <returns></returns>
		public static Dictionary<string, int> GetStatistikaByKind()
		{
			using (var db = Helper.GetModel())
			{
				// Groups by bike type name, not kind code, and keeps the eight largest groups.
				var query = db.Bikes.GroupBy(p => p.BikeTypes.NameType)
					.Select(g => new { Suma = g.Count(), Name = g.Key }).OrderByDescending(p => p.Suma).Take(8);
				var d = new Dictionary<string, int>();
				foreach (var item in query)
					d.Add(item.Name, item.Suma);

				return d;
			}
		}

		/// <summary>
		/// Statistika registrací po měsících
		/// </summary>
		/// <param name="dtFrom"></param>
		/// <param name="dtTo"></param>
		/// <returns></returns>
		public static List<object[]> GetStatistikaRegistrace(DateTime dtFrom, DateTime? dtTo = null)
		{

			using (var db = Helper.GetModel())
			{
				// Default end is the start of tomorrow, which covers all of today.
				if (dtTo == null)
					dtTo = DateTime.Now.AddDays(1).Date;
				// Rows are fetched first and grouped in memory by a month label formatted with the
				// current culture.
				var query = (db.Bikes.Where(p => p.RegDate >= dtFrom.Date && p.RegDate < dtTo.Value).OrderBy(p => p.RegDate)
					.Select(p => new { p.RegDate }))
							.ToList()
							.GroupBy(p => p.RegDate.ToString("MMM.yyyy"))
							.Select(g => new { Suma = g.Count(), Date = g.Key });
				var results = new List<object[]>();
				// Walks month by month from the first of dtFrom's month while still on or before
				// dtTo, adding 0 for months without registrations; a range from mid-January to
				// mid-March gives three entries.
				dtFrom = new DateTime(dtFrom.Year, dtFrom.Month, 1);
				while (dtFrom <= dtTo.Value)
				{
					var dt = dtFrom.ToString("MMM.yyyy");
					var itm = query.FirstOrDefault(p => p.Date == dt);
					if (itm != null)
						results.Add(new object[] { itm.Date, itm.Suma });
					else
						results.Add(new object[] { dt, 0 });
					dtFrom = dtFrom.AddMonths(1);
				}
				return results;
			}
		}

		public static decimal GetPriceAll()
		{
			using (var db = Helper.GetModel())
			{
				// Totals prices of all bikes except deregistered ones; null prices are skipped,
				// and with no prices at all the result is 0.
				var suma = db.Bikes.Where(p => p.IDBikeState != (int)BikeStates.Deregister).Sum(p => p.Price);
				return suma == null ? 0 : suma.Value;
			}
		}

		public static Bike GetLastAdd()
		{
			Bike result = null;
			using (var db = Helper.GetModel())
			{
				// "Last" means the latest registration date, not the latest created row.
				var ress = db.Bikes.OrderByDescending(p => p.RegDate).FirstOrDefault();
				if (ress != null)
					result = new Bike(ress);

			}
			return result;
		}

		/// <summary>
		/// Values match the IDBikeState column; Deleted marks soft-deleted bikes.
		/// </summary>
		public enum BikeStates : int
		{
			[DescriptionLocalize("Register")]
			Register = 1,
			[DescriptionLocalize("Deregister")]
			Deregister = 2,
			[DescriptionLocalize("Stolen")]
			Stolen = 3,
			[DescriptionLocalize("Lose")]
			Lose = 4,
			[DescriptionLocalize("Deleted")]
			Deleted = 5,
		}

		public enum GenderTypes : int
		{
			/// <summary>
			/// None is stored as a null Gender, never as 0.
			/// </summary>
			None = 0,
			Male = 1,
			Female = 2,
			Child = 3,
		}

		/// <summary>
		/// Stored in the database by member name, not by number.
		/// </summary>
		public enum KindCodes : int
		{
			[DescriptionLocalize("Bikes")]
			bike = 0,
			[DescriptionLocalize("Wheels")]
			wheel = 1,
			[DescriptionLocalize("Scooters")]
			scooter = 2,
			[DescriptionLocalize("Strollers")]
			stroller = 3,
		}

		/// <summary>
		/// Stored as a byte in StateCentral; any edit through UpdateBikeData resets it to NoSync.
		/// </summary>
		public enum StateCentralTypes : int
		{
			[DescriptionLocalize("StateCentralTypesNoSync")]
			NoSync = 0,
			[DescriptionLocalize("StateCentralTypesSyncOk")]
			SyncOk = 1,
			[DescriptionLocalize("StateCentralTypesSyncWaiting")]
			SyncWaiting = 2,
			[DescriptionLocalize("StateCentralTypesSyncRemoteFail")]
			SyncRemoteFail = 3,
		}
	}
}

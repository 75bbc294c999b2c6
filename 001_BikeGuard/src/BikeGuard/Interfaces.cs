using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Net.Mail;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Linq.Expressions;
using System.Data.Entity;
using BikeGuard.Core;
using BikeGuard.Core.Database;
using BikeGuard.Core.Security;
using BikeGuard.Models;
using BikeGuard.Models.Bikes;
using BikeGuard.Models.ListCodes.Interfaces;
using Newtonsoft.Json.Converters;
using Velsavia.DTO;

namespace BikeGuard
{
	/// <summary>
	///  Úroveň essage logu
	/// </summary>
	public enum ELogLevel
	{
		/// <summary>
		///  Ladění 
		/// </summary>

		[DescriptionLocalize("LogDEBUG")]
		DEBUG = 1,

		/// <summary>
		///  Chyba (nefatální) 
		/// </summary>
		[DescriptionLocalize("LogERROR")]
		ERROR = 2,

		/// <summary>
		///  Fatální chyba 
		/// </summary>

		[DescriptionLocalize("LogFATAL")]
		FATAL = 3,

		/// <summary>
		///  Informační zpráva 
		/// </summary>

		[DescriptionLocalize("LogINFO")]
		INFO = 4,

		/// <summary>
		///  Varování 
		/// </summary>

		[DescriptionLocalize("LogWARN")]
		WARN = 5,
	}

}

namespace BikeGuard.Core
{
	/// <summary>
	/// Paging, sorting and filtering input for table views. Start is the number of rows skipped and
	/// Length the number of rows returned.
	/// </summary>
	public interface IDataTableParams
	{
		/// <summary>
		/// Hodnteo pro filtrování
		/// </summary>
		string SpeedFiltr { get; set; }
		/// <summary>
		/// Název sloupce pro řazení
		/// </summary>
		string Order { get; set; }
		/// <summary>
		/// Řazení vzestupné nebo sestupné
		/// </summary>
		OrderDirs OrderDir { get; set; }
		/// <summary>
		/// Záznam od kterého vráčíme
		/// </summary>
		int Start { get; set; }
		/// <summary>
		/// Počet záznamů
		/// </summary>
		int Length { get; set; }
	}

	public interface IImageHasher
	{
		string GetHash(byte[] buff);
	}

	public interface IImageFileService
	{
		/// <summary>
		/// Over jestli existuje soubor a načti plný název souboru s cestou
		/// </summary>
		void Init(Photos photo, out string fullPath);
	}
	
	public interface IMailSettings
	{
		string SmtpHost { get; set; }
		Int16? SmtpPort { get; set; }
		string SmtpLogin { get; set; }
		string SmtpPassword { get; set; }

		/// <summary>
		/// Mail z kterého se odesílají maily
		/// </summary>
		string MailFrom { get; set; }
		string MailFromError { get; set; }

		IEnumerable<string> DebugMails { get; set; }
		IEnumerable<string> ErrRecipientsMails { get; set; }
	}

	public interface IMailer
	{
		bool SendMail(MailMessage msg);
		bool SendMailError(string subjekt, string message, Exception err = null);
		bool SendMailError(Exception err);
		bool SendMailError(string message, Exception err = null);
	}

	public interface IResponseAjax
	{
		bool error { get; set; }

		string msg { get; set; }
		string[] allErrors { get; set; }
		object data { get; set; }

		JsonResult GetJson();
	}

	public interface IImageManager
	{
		/// <summary>
		/// Náhled pro tabulku 200x80
		/// </summary>
		byte[] GetSmallImageForTable(int idBike, out string contentType);
		byte[] GetImageThumb(int idBike, string index, out string contentType);
		byte[] GetFullImage(int idBike, string index, out string contentType);

		byte[] GetImageThumb(byte[] buff);
		void PhotosSaveData(ImageUploadCache.ItemImages photos, BikeGuard.Core.Database.Bikes data, bikesEntity dbContext);
		void SetDataPhoto(byte[] buff, Photos dataPhoto);
		List<Photos> LoadForSync(int idBike, bikesEntity dbContext);
	}

	/// <summary>
	/// asc is 0, so an unset OrderDir means ascending.
	/// </summary>
	public enum OrderDirs : int
	{
		/// <summary>
		/// Řazení vzestupné
		/// </summary>
		asc,
		/// <summary>
		/// Řazeni sestupné
		/// </summary>
		desc,
	}

}

namespace BikeGuard.Core.Database
{
	/// <summary>
	/// Implemented by Updater. The interface has no access modifier, so it is visible only inside
	/// this assembly.
	/// </summary>
	interface IUpdater
	{
		/// <summary>
		/// Jestli se jedna o zastaralou DB
		/// </summary>
		bool IsNeedUpdate { get; }
		int Version { get; }
		int NewVersion { get; }
		void Update();
	}

}
namespace BikeGuard.Core.Security
{
	/// <summary>
	/// Callers compare scores with "&lt;" against the required strength, so the numeric order of
	/// these values must stay ascending.
	/// </summary>
	public enum PasswordScore
	{
		Blank = 0,
		VeryWeak = 1,
		Weak = 2,
		Medium = 3,
		Strong = 4,
		VeryStrong = 5,
	}

  public interface IPasswordAdvisor
  {
    PasswordScore CheckStrength(string password);
  }
}

namespace BikeGuard.Core.Security
{
  public interface IPasswordGenerator
  {
    /// <summary>
    /// Get new strong password
    /// </summary>
    string GetPassword();
  }
}

namespace BikeGuard.Models.ListCodes.Interfaces
{
  public interface IListCode
  {
    /// <summary>
    /// Convert data to DropwDown items
    /// </summary>
    IEnumerable<SelectListItem> GetDrowpDownList(bool withEmpty);


    IEnumerable<IListCodeItem> Data { get; }

    /// <summary>
    /// Get by ID or null
    /// </summary>
    IListCodeItem GetByID(int id);

    /// <summary>
    /// Get by name or null. IF dupliacte then return only first!
    /// </summary>
    IListCodeItem GetByName(string name);
    
    void Delete(int id);

    IListCodeItem CreateNew();
  }

  public interface IListCodeItem
  {
    int? ID { get; set; }
    string Name { get; set; }

    /// <summary>
    /// Save to database
    /// </summary>
    void Save();
  }
}

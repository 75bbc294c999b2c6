/*
 * Admin form model for the application settings: it copies values from the shared Setting object,
 * validates them through data annotations, and Save writes them back onto Helper.Settings. The
 * list properties build dropdown entries whose values are enum names, so the posted strings bind
 * back to the enum properties. IsAllowRestoreFromCentral asks the central service at most once per
 * instance and caches the answer.
 */
using BikeGuard.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;


namespace BikeGuard.Models.Admin
{
    public class Settings
    {
        /// <summary>
        /// Null means not yet asked; the getter below fills it once and reuses the result.
        /// </summary>
        private bool? m_IsAllowRestoreFromCentral = null;

        [Required]
        [StringLength(150)]
        public String OrganisationName { get; set; }
        public String FirstPage { get; set; }
        public String ImageSize { get; set; }
        public String CentralEmail { get; set; }
        public String CentralUrl { get; set; }
        [StringLength(50)]
        public string CentralApiKey { get; set; }
        public bool CentralUseApi { get; set; }
        /// <summary>
        /// Must be 8 to 20 characters, all lowercase a to z; digits, capitals or any other
        /// characters fail the pattern.
        /// </summary>
        [StringLength(20, MinimumLength = 8)]
        [RegularExpression("^[a-z]+$", ErrorMessageResourceName = "err_valid_little_chars", ErrorMessageResourceType = typeof(ViewRes.Texts))]
        public string CentralCode { get; set; }
        /// <summary>
        /// Must be 10 to 50 characters long.
        /// </summary>
        [StringLength(50, MinimumLength = 10)]
        public string CentralKey { get; set; }
        public Setting.SyncPhotoType SyncPhoto { get; set; }
        public Setting.SyncDataType SyncData { get; set; }
        public Core.Security.PasswordScore PasswordStrenght { get; set; }
        public int SessionTimeout { get; set; }
        [Required]
        public int BakupInterval { get; set; }
        public String DefaultRegPlace { get; set; }
        public String DefaultCodeType { get; set; }
        public bool IsLoginOnHomePage { get; set; }
        public bool UseListMicroCode { get; set; }
        public int IDCountry { get; set; }
        /// <summary>
        /// Get-only: set only by the constructor from Setting and never written back by Save.
        /// </summary>
        public bool IsPhotosInDatabase { get; }
        public String PhotoStroragePath { get; }

        public Settings() { }

        public Settings(Setting sett)
            : this()
        {
            OrganisationName = sett.OrganisationName;
            FirstPage = sett.FirstPage;
            ImageSize = sett.ImageSize;
            CentralEmail = sett.CentralEmail;
            CentralUrl = sett.CentralUrl;
            CentralApiKey = sett.CentralApiKey;
            CentralCode = sett.CentralCode;
            CentralKey = sett.CentralKey;
            CentralUseApi = sett.CentralUseApi;
            SyncPhoto = sett.SyncPhoto;
            SyncData = sett.SyncData;
            PasswordStrenght = sett.PasswordStrength;
            SessionTimeout = sett.SessionTimeout;
            BakupInterval = sett.BackupInterval;
            IsLoginOnHomePage = sett.IsLoginOnHomePage;
            DefaultRegPlace = sett.DefaultRegPlace;
            DefaultCodeType = sett.DefaultCodeType;
            UseListMicroCode = sett.UseListMicroCode;
            // Requires a CountryDefault with a non-null ID; otherwise this line throws.
            IDCountry = sett.CountryDefault.ID.Value;
            IsPhotosInDatabase = sett.IsPhotosInDatabase;
            PhotoStroragePath = sett.PhotoStroragePath;
        }

        public void Save()
        {
            // Enabling the central API without a key is rejected before any setting is changed.
            if (CentralUseApi && String.IsNullOrEmpty(CentralApiKey))
                throw new ExceptionValidate(ViewRes.Texts.err_validate_webapi_missing_key );

            // Assigns into the shared settings object held by Helper.Settings; CentralUrl and the
            // two photo storage values are not written here.
            Setting sett = Helper.Settings;
            sett.OrganisationName = OrganisationName;
            sett.FirstPage = FirstPage;
            sett.ImageSize = ImageSize;
            sett.CentralEmail = CentralEmail;
            sett.CentralUseApi = CentralUseApi;
            sett.CentralApiKey  = CentralApiKey;
            sett.CentralCode = CentralCode;
            sett.CentralKey = CentralKey;
            sett.SyncPhoto = SyncPhoto;
            sett.SyncData = SyncData;
            sett.PasswordStrength = PasswordStrenght;
            sett.SessionTimeout = SessionTimeout;
            sett.BackupInterval = BakupInterval;
            sett.IsLoginOnHomePage = IsLoginOnHomePage;
            sett.DefaultRegPlace = DefaultRegPlace;
            sett.DefaultCodeType = DefaultCodeType;
            sett.UseListMicroCode = UseListMicroCode;
            // The country is looked up again by IDCountry, so the setting holds the country object
            // rather than a bare id.
            sett.CountryDefault = BikeGuard.Models.ListCodes.Countries.Country.GetByID(IDCountry);
        }

        public List<SelectListItem> PasswordScoreList
        {
            get
            {
                var list = new List<SelectListItem>();
                // Lists every PasswordScore value in declaration order; each label comes from the
                // resource named Pw plus the enum name.
                foreach (Core.Security.PasswordScore score in Enum.GetValues(typeof(Core.Security.PasswordScore)))
                {
                    list.Add(new SelectListItem { Text = Helper.GetResource("Pw" + score.ToString()), Value = score.ToString() } );
                }

                return list;
            }
        }

        public List<SelectListItem> SyncPhotoTypeList
        {
            get
            {
                var list = new List<SelectListItem>();
                using (var model = Helper.GetModel())
                {
                    // Fixed order None, First, All; labels come from resources named
                    // SyncPhotoType_ plus the enum name.
                    list.Add(new SelectListItem { Text = Helper.GetResource("SyncPhotoType_" + Setting.SyncPhotoType.None.ToString()), Value = Setting.SyncPhotoType.None.ToString() });
                    list.Add(new SelectListItem { Text = Helper.GetResource("SyncPhotoType_" + Setting.SyncPhotoType.First.ToString()), Value = Setting.SyncPhotoType.First.ToString() });
                    list.Add(new SelectListItem { Text = Helper.GetResource("SyncPhotoType_" + Setting.SyncPhotoType.All.ToString()), Value = Setting.SyncPhotoType.All.ToString() });
                }
                return list;
            }
        }

        public List<SelectListItem> SyncDataTypeList
        {
            get
            {
                var list = new List<SelectListItem>();
                using (var model = Helper.GetModel())
                {
                    // Only Simple and Full are offered, with labels from resources named
                    // SyncDataType_ plus the enum name.
                    list.Add(new SelectListItem { Text = Helper.GetResource("SyncDataType_" + Setting.SyncDataType.Simple.ToString()), Value = Setting.SyncDataType.Simple.ToString() });
                    list.Add(new SelectListItem { Text = Helper.GetResource("SyncDataType_" + Setting.SyncDataType.Full.ToString()), Value = Setting.SyncDataType.Full.ToString() });
                }
                return list;
            }
        }


        public bool IsAllowRestoreFromCentral
        {
            get
            {
                if (!m_IsAllowRestoreFromCentral.HasValue)
                {
                    // Defaults to false, so with CentralUseApi off no request is made and the
                    // answer stays false.
                    m_IsAllowRestoreFromCentral = false;
                    if ( Helper.Settings.CentralUseApi)
                    {
                        Core.Mivirix.Connector cent = new Core.Mivirix.Connector();
                        // Any exception from the connector call is logged and yields false, so a
                        // central outage does not break reading this property.
                        try
                        {
                            Velsavia.DTO.Organisation org = cent.GetOrganisation(Helper.Settings.CentralCode);
                            m_IsAllowRestoreFromCentral = org.AllowRestore;
                        }
                        catch (Exception ex)
                        {
                           Log.WriteError(ex, "Settings.IsAllowRestoreFromCentral fail.");
                           m_IsAllowRestoreFromCentral = false;
                        }
                    }
                }
                return m_IsAllowRestoreFromCentral.Value;
            }
        }
    }
}

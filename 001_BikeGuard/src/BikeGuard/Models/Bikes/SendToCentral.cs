/*
 * Pushes selected bikes to a remote registry and records the outcome for each bike in the
 * database. SendToWebAPI loads the bikes whose IDs are in MarksID and turns each one into a
 * RegSubjectSave, using the helper methods for its name and description. Depending on the photo
 * sync setting, it attaches photos, then sends the record through the Mivirix connector. Each
 * bike's StateCentral is set to success or failure, and all changes are saved together at the end.
 * Failures are also returned as messages keyed by bike ID.
 */
using BikeGuard.Core.Database;
using BikeGuard.Core;
using Velsavia.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BikeGuard.Core.Mivirix;

namespace BikeGuard.Models.Bikes
{
    public class SendToCentral
    {
        const int VersionXml = 2;

        public string Email { get; set; }
        public string Desc { get; set; }
        public int[] MarksID { get; set; }


        /// <summary>
        /// Only the manufacturer and the type name make up the result; for example, X and Y give "X
        /// Y".
        /// </summary>
        public static string GetNameForCentral(string manufacturer, string nameType, string kindCode)
        {
            return string.Format("{0} {1}", manufacturer, nameType);
        }

        public static string GetDescForCentral(string color)
        {
            return string.Format("{0}: {1}", ViewRes.Texts.Color, color);
        }
        /// <summary>
        /// Builds text from "label: value" pairs taken from the bike's details, skipping empty
        /// values. Most pairs end with ", ", while the type line and the two description lines end
        /// with a line break. Bikes and wheelchairs list different fields, and any other KindCode
        /// gets only the two description lines.
        /// </summary>
        string GetDescForCentral(Core.Database.Bikes bike)
        {
            StringBuilder result = new StringBuilder();
            Action<string, string, bool> AddText = (name, value, newLine) =>
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        result.Append(name + ": " + value); result.Append(newLine ? "\r\n" : ", ");
                    }
                };
            if (bike.KindCode == "bike")
            {
                AddText(ViewRes.Texts.Type, "[" + ViewRes.Texts.Bike + "] ", true);
                AddText(ViewRes.Texts.Color, bike.Color, false);
                if (bike.BikeSizes != null) AddText(ViewRes.Texts.Size, bike.BikeSizes.NameSize, false);                  
                if (bike.BikeFrames != null) AddText(ViewRes.Texts.FrameType, bike.BikeFrames.NameFrame, false);         
                if (bike.BikeForks != null) AddText(ViewRes.Texts.Forks, bike.BikeForks.NameFork, false);
                if (bike.BikeBrakes != null) AddText(ViewRes.Texts.Brakes, bike.BikeBrakes.BrakeName, false);
                if (bike.BikeGears != null) AddText(ViewRes.Texts.Gear, bike.BikeGears.NameGear, false);
            }
            else if (bike.KindCode == "wheel")
            {
                AddText(ViewRes.Texts.Type, "[" + ViewRes.Texts.WheelChair + "] ", true);
                AddText(ViewRes.Texts.Color, bike.Color, false);
                if (bike.BikeTypes != null) AddText(ViewRes.Texts.WheelType, bike.BikeTypes.NameType, false);                
                if (bike.BikeFrames != null) AddText(ViewRes.Texts.FrameType, bike.BikeFrames.NameFrame, false);                
                if (bike.Width != null)  AddText(ViewRes.Texts.FrameWidth, bike.Width.ToString() + " cm", false);
            }
            AddText(ViewRes.Texts.Description, bike.Condition, true);
            AddText(ViewRes.Texts.Description, bike.TechConditionDesc, true);
            // Both separators are two characters long, so dropping the last two characters removes
            // the trailing one; for example, "Color: red, " becomes "Color: red".
            if (result.Length > 2)
                result.Remove(result.Length - 2, 2);
            // The cut to 1000 characters happens after trimming, so a shortened text can end in
            // the middle of a word.
            if (result.Length > 1000)
                result.Length = 1000;
            return result.ToString();
        }



        /// <summary>
        /// Returns an empty dictionary when every send succeeds. Otherwise, each failed bike ID
        /// maps to a localized error message. MarksID must be set, because the query filters on it.
        /// </summary>
        public Dictionary<int, string> SendToWebAPI(IImageManager imageManager)
        {
            var result = new Dictionary<int, string>();
            // send to WEBApi
            using (var db = Helper.GetModel())
            {
                var bikes = db.Bikes.Where(p => MarksID.Contains(p.IDBike)); // zjistime data o vozikoch
                var conn = new BikeGuard.Core.Mivirix.Connector();
                foreach ( var bike in bikes) // projedeme je a posleme na server
                {
                    // Name reads Manufacturers and BikeTypes from each bike, so both related rows
                    // must be present.
                    var regSubj = new RegSubjectSave
                    {
                        CodeMicro = bike.CodeMicroPoint,
                        CodeType = bike.CodeType,
                        Desc = GetDescForCentral(bike),
                        Name = GetNameForCentral(bike.Manufacturers.Name, bike.BikeTypes.NameType, bike.KindCode),
                        RegNumber = bike.RegNumber,
                        SerialNumber = bike.FrameNumber,
                        Group = bike.KindCode,
                        State = ((Bikes.BikeStates)bike.IDBikeState).ToString()
                    };

                    // With SyncPhoto set to None, no photos are attached. First sends only the
                    // first photo the image manager returns, and any other setting sends all of
                    // them.
                    if (Helper.Settings.SyncPhoto != BikeGuard.Core.Setting.SyncPhotoType.None)
                    {
                        var photos = imageManager.LoadForSync(bike.IDBike, db); // zjistime data fotky
                        if (photos.Any())
                        {
                            var photosDTO = new List<Velsavia.DTO.Photo>(photos.Count());
                            foreach (var photo in photos)
                            {
                                // Each photo Index must be numeric text, because it is parsed with
                                // int.Parse, which throws outside the try block below.
                                var photoDTO = new Velsavia.DTO.Photo
                                {
                                    ContentType = photo.ContentType,
                                    Image = photo.Data,
                                    Index = int.Parse(photo.Index),
                                    Note = photo.Note
                                };
                                photosDTO.Add(photoDTO);
                                if (Helper.Settings.SyncPhoto == Core.Setting.SyncPhotoType.First) // pri first staci jedna fotka
                                    break;
                            }
                            regSubj.Photos = photosDTO.ToArray();
                        }
                    }

                    var sentBike = db.Bikes.SingleOrDefault(p => p.IDBike == bike.IDBike); // zapiseme do db, ze je zaslane
                    // NoSync is only the starting value; it is always replaced by SyncOk or
                    // SyncRemoteFail before it is stored.
                    Bikes.StateCentralTypes newState = Bikes.StateCentralTypes.NoSync;
                    try
                    {
                        conn.SaveBike(regSubj);
                        newState = Bikes.StateCentralTypes.SyncOk;
                    }
                    catch (Exception ex)
                    {
                        newState = Bikes.StateCentralTypes.SyncRemoteFail;
                        result.Add(bike.IDBike, string.Format(ViewRes.Texts.err_sync_item, regSubj.Name, regSubj.RegNumber, ex.Message));
                        // The request is serialized and logged with the error, so the payload that
                        // failed can be inspected.
                        var logData = Core.XmlSerializer.Serialize<RegSubjectSave>(regSubj); // + zaslany soubor
                        Log.LogToDb(ELogLevel.ERROR, ViewRes.Texts.err_sync_item_log + regSubj.RegNumber.ToString() + "\r\n" + ex.Message, Log.EventTypes.Sync, logData);
                    }
                    sentBike.StateCentral = (byte)newState;
                }
                // All bikes are saved in one call, so an exception thrown outside the per-bike
                // try, such as from the query or a parse, leaves no state changes stored.
                db.SaveChanges();
            }
            return result;
        }
    }

}

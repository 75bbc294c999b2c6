/*
 * Compares the bikes that the remote service lists with local bike records, and recreates the
 * missing ones locally. Data loads the remote list through a Connector and matches each entry to a
 * local bike by RegNumber; it caches the result until ClearData. StartRestore takes the cached
 * entries that have no local match, fetches detail and photos, maps them to a BikeDetail through
 * the conversion and lookup helpers, saves it for the owner and marks the entry Exists.
 */
using BikeGuard.Core;
using BikeGuard.Core.Mivirix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BikeGuard.Models.Admin
{
    public class ServerData : BaseModel
    {
        Connector m_conn;

        List<ItemData> m_data;


        BikeGuard.Models.ListCodes.Manufacturers m_manufacturers = new Models.ListCodes.Manufacturers();
        BikeGuard.Models.ListCodes.Interfaces.IListCode m_types = BikeGuard.Models.ListCodes.ListCodeFactory.GetBikeTypes();

        public ServerData() {
            m_conn = new Connector();
        }

        public static Velsavia.DTO.RegSubjectSave GetDetail(int id)
        {
            Connector conn = new Connector();
            return conn.LoadDetailBike(id);

        }

        /// <summary>
        /// Any state text not listed here, including null, becomes Register.
        /// </summary>
        BikeGuard.Models.Bikes.Bikes.BikeStates ConvertState(string text)
        {
            switch (text)
            {
                case "Deregistered":
                    return Models.Bikes.Bikes.BikeStates.Deregister;
                case "Stolen":
                    return Models.Bikes.Bikes.BikeStates.Stolen;
                case "Lose":
                    return Models.Bikes.Bikes.BikeStates.Lose;
                case "Deleted":
                    return Models.Bikes.Bikes.BikeStates.Deleted;
            }

            return Models.Bikes.Bikes.BikeStates.Register;
        }

        /// <summary>
        /// The text is not read, so every bike is restored with kind code bike.
        /// </summary>
        BikeGuard.Models.Bikes.Bikes.KindCodes ConvertGroup(string text)
        {
            return Models.Bikes.Bikes.KindCodes.bike;
        }



        /// <summary>
        /// Compares lowercase names and keeps manufacturers whose name starts the bike name. It
        /// accepts only a single match, so zero or several matches fall back to the first
        /// manufacturer. Example: "Abc Road" with "Abc" and "Abx" selects "Abc".
        /// </summary>
        Models.ListCodes.Manufacturers.Manufacturer GetManufacturer(string name)
        {
            var data = m_manufacturers.Data.Where(p => { return name.ToLower().StartsWith(p.Name.ToLower()); });
            if (data.Count() == 1) {
                return data.First();
            }

            return m_manufacturers.Data.First();
        }

        /// <summary>
        /// The type name must occur after position 0, so a match at the very start is ignored.
        /// Example: in "Abc Road" the type "Road" is found at 4 and is chosen; with no match, the
        /// first type is used.
        /// </summary>
        Models.ListCodes.BikeTypes.BikeType GetBikeType(string name)
        {
            var data = m_types.Data.Where(p => { return name.LastIndexOf(p.Name) > 0; });
            if (data.Count() > 0) {
                return (Models.ListCodes.BikeTypes.BikeType)data.First();
            }

            return (Models.ListCodes.BikeTypes.BikeType)m_types.Data.First();
        }

        /// <summary>
        /// Returns the number of bikes restored, at most three per call, because the loop breaks
        /// once count reaches 3. Each entry needs a RegNumber value.
        /// </summary>
        public int StartRestore(int idOwner)
        {
            int count = 0;
            foreach (var p in Data.Where(p => !p.Exists)) {

                var data = GetDetail(p.RegNumber.Value);

                // Strips the resource prefix and its trailing space so the rest of the name can be
                // matched to a manufacturer and a type.
                var name = data.Name.Replace(ViewRes.Texts.ReplaceNameFromVelsavia+" ", "");

                var bike = new Models.Bikes.Bikes.BikeDetail() {
                    IDOwner = idOwner,
                    CodeMicro = data.CodeMicro,
                    CodeType = data.CodeType,
                    RegNumber = data.RegNumber,
                    FrameNumber = data.SerialNumber,
                    IDState = (byte)ConvertState(data.State),
                    StateCentral = Models.Bikes.Bikes.StateCentralTypes.SyncOk,
                    KindCode = ConvertGroup(data.Group),

                    IDManufacturer = GetManufacturer(name).ID.Value,
                    IDType = GetBikeType(name).ID.Value,

                    Note = string.Format(ViewRes.Texts.RestoreFromVelsavia, DateTime.Now),
                    RegDate = p.DateReg,
                    ImgManager = Helper.Container.Resolve<IImageManager>()
                };
                // An HTTP sync failure on one photo is logged and only that photo is skipped;
                // other exceptions stop the restore.
                List<byte[]> photos = new List<byte[]>();

                foreach (var ph in data.Photos) {
                    byte[] blob = null;
                    try {
                        blob = GetPhoto(p.RegNumber.Value, ph.Index);
                    }
                    catch (BikeGuard.Core.Mivirix.ExceptionSyncHttp ex) {
                        Log.WriteError(ex, string.Format(ViewRes.Texts.err_download_photo, p.RegNumber, data.Name));
                        continue;
                    }

                    photos.Add(blob);
                }

                bike.Save(photos);

                // Marking the cached entry stops a later call on the same instance from restoring
                // this bike again.
                p.Exists = true;
                count++;
                if (count > 2)
                    break;
            }

            return count;
        }

        public List<ItemData> Data {
            get {
                if (m_data == null) {
                    m_data = new List<ItemData>();
                    using (var db = Helper.GetModel()) {
                        // Local bikes are reduced to the fields needed for matching and naming.
                        var data = from p in db.Bikes
                                   orderby p.RegNumber
                                   select new {
                                       p.RegNumber,
                                       Manufacturer = p.Manufacturers.Name,
                                       NameType = p.BikeTypes.NameType,
                                       p.KindCode
                                   };

                        var list = m_conn.LoadBikes();

                        foreach (var p in list) {

                            string name = null;
                            bool exists = false;
                            // Throws if two local bikes share a registration number; with no
                            // match, Name stays null and Exists stays false.
                            var bd = data.SingleOrDefault(p1 => p1.RegNumber == p.RegNumber);
                            if (bd != null) {
                                name = BikeGuard.Models.Bikes.SendToCentral.GetNameForCentral(bd.Manufacturer, bd.NameType, bd.KindCode);
                                exists = true;
                            }

                            var item = new ItemData {
                                ID = p.ID,
                                CodeMicro = p.CodeMicro,
                                RegNumber = p.RegNumber,
                                DateReg = p.DateReg,
                                State = p.State,
                                Name = name,
                                Exists = exists,
                            };

                            m_data.Add(item);
                        }
                    }
                }


                return m_data;
            }
        }

        internal static byte[] GetPhoto(int id, int phIndex)
        {
            Connector conn = new Connector();
            return conn.LoadPhoto(id, phIndex);
        }

        /// <summary>
        /// The next read of Data reloads both the remote list and the local bikes.
        /// </summary>
        internal void ClearData()
        {
            m_data = null;
        }

        public class ItemData
        {
            public int ID { get; set; }
            public string CodeMicro { get; set; }
            public int? RegNumber { get; set; }

            public DateTime DateReg { get; set; }
            public string State { get; set; }
            public string Name { get; set; }
            public bool Exists { get; set; }
        }
    }
}

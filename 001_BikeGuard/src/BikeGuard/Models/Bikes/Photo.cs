/*
 * Carries one bike photo between the Photos database row and the views. DataAsBase64 turns the
 * bytes into a data URI with a fixed PNG content type, and Resize replaces Data with a scaled
 * copy.
 */
using BikeGuard.Core.Database;
using System.Web;
using System.ComponentModel.DataAnnotations;
using System;
using BikeGuard.Core;

namespace BikeGuard.Models.Bikes
{
    public class Photo
    {
        public int? ID { get; set; }
        public int IDBike { get; set; }
        public byte[] Data { get; set; }
        public string ContentType { get; set; }
        public string Index { get; set; }
        public string Note { get; set; }

        public string DataAsBase64 { get { return "data:image/png;base64," + System.Convert.ToBase64String(Data);} }

        public Photo() { }

        public Photo(Photos data)
            : this()
        {
            ID = data.IDPhoto;
            IDBike = data.IDBike;
            Data = data.Data;
            ContentType = data.ContentType;
            Index = data.Index;
            Note = data.Note;
        }


        public void Resize(int width, int height)
        {
            // Null or empty data is left as it is. Otherwise the bytes are decoded to an image,
            // scaled and encoded back.
            if (Data != null && Data.Length > 0)
            {
                var img = Helper.byteArrayToImage(Data);
                Data = Helper.imageToByteArray(Helper.ScaleImage(img, width, height));
            }
        }
    }

}

/*
 * Holds uploaded images in memory, grouped by an item key. The indexer creates an ItemImages entry
 * on first access, so SetImage and RemoveImage work for any key. Clear drops one key and Dispose
 * drops them all. Each ItemImages keeps one Img per index string, which either holds resized image
 * bytes or is marked Deleted to record a removal.
 */
using BikeGuard.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Helpers;

namespace BikeGuard.Models.Bikes
{
    public class ImageUploadCache : IDisposable
    {
        bool disposed = false; // to detect redundant calls

        public ImageUploadCache()
        {
            Items = new Dictionary<string, ItemImages>();
        }

        public Dictionary<string, ItemImages> Items { get; private set; }

        public void SetImage(string guid, string index, HttpPostedFileBase data)
        {
            this[guid].SetImage(index, data);
        }

        internal void RemoveImage(string guid, string index)
        {
            this[guid].RemoveImage(index);
        }

        /// <summary>
        /// A missing key gets a new, empty ItemImages, so reading never throws
        /// KeyNotFoundException, but it does add an entry.
        /// </summary>
        public ItemImages this[string guid]
        {
            get
            {
                if (!Items.ContainsKey(guid))
                    Items.Add(guid, new ItemImages());
                return Items[guid];
            }
        }

        public void Clear(string guid)
        {
            Items.Remove(guid);
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The keys are copied to an array first because Clear removes entries from the
                    // dictionary being enumerated.
                    foreach (var key in Items.Keys.ToArray())
                        Clear(key);
                    Items.Clear();
                }
                disposed = true;
            }
        }

        ~ImageUploadCache()
        {
            Dispose(false);
        }
        #endregion

        public class ItemImages
        {
            public List<Img> Images { get; private set; }
            public DateTime Created { get; private set; }

            public ItemImages()
            {
                Created = DateTime.Now;
                Images = new List<Img>();
            }

            public void SetImage(string index, HttpPostedFileBase data)
            {
                // Rewinds the stream so the whole upload is read even if something has already
                // consumed it.
                data.InputStream.Position = 0;
                var buffer = new byte[data.InputStream.Length];
                data.InputStream.Read(buffer, 0, buffer.Length);

                var webImage = new WebImage(buffer);
                // Scales the image to the configured width and height while keeping the aspect
                // ratio. The false argument lets smaller images be enlarged as well.
                var image = webImage.Resize(Core.Setting.Instance.ImgWidth, Core.Setting.Instance.ImgHeight, true, false).GetBytes();

                // An existing entry for the same index is overwritten in place, which also clears
                // an earlier Deleted mark.
                if (!Images.Any(p => p.Index == index))
                    Images.Add(new Img { Index = index, ContentType = data.ContentType, Buffer = image, Deleted = false });
                else
                {
                    var it = Images.Single(p => p.Index == index);
                    it.Buffer = image;
                    it.ContentType = data.ContentType;
                    it.Deleted = false;
                }
            }

            internal void RemoveImage(string index)
            {
                // An unknown index still gets a Deleted entry, so the removal is recorded even
                // when no image was uploaded for it. A known index has its bytes and content type
                // dropped.
                if (!Images.Any(p => p.Index == index))
                {
                    var i = new Img { Index = index, Deleted = true };
                    Images.Add(i);
                }
                else
                {
                    var i = Images.Single(p => p.Index == index);
                    i.Deleted = true;
                    i.ContentType = null;
                    i.Buffer = null;
                }
            }

            public string[] GetIndexes()
            {
                var list = new List<String>(Images.Count);
                foreach (var item in Images)
                    list.Add(item.Index);
                return list.ToArray();
            }

            public Img GetImage(string index)
            {
                return Images.SingleOrDefault(p => p.Index == index);
            }

            public class Img
            {
                public byte[] Buffer { get; set; }
                public string ContentType { get; set; }
                public string Index { get; set; }
                public bool Deleted { get; set; }
            }
        }
    }

}

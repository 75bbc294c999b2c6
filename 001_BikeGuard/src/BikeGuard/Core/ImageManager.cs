/*
 * Stores and serves bike photos either inline in Photos.Data or as files on disk, and scales them
 * into JPEG thumbnails. SetDataPhoto follows Setting.Instance.IsPhotosInDatabase when writing,
 * while ReadData decides by whether FileNameImage is set, so inline rows still read after
 * switching to disk. ImageFileService assigns a file name and resolves its path under the document
 * root. ImageHasher gives a lowercase hex SHA-256 of the bytes, stored beside the file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BikeGuard.Core.Database;
using BikeGuard.Models.Bikes;

namespace BikeGuard.Core
{
    public class ImageHasher : IImageHasher
    {
        public string GetHash(byte[] buff)
        {
            using (var sha = SHA256.Create())
            {
                // BitConverter yields dash-separated byte pairs; dropping the dashes and lowering
                // gives 64 lowercase hex characters for the 32-byte hash.
                return BitConverter.ToString(sha.ComputeHash(buff)).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    public class ImageFileService : IImageFileService
    {
        private readonly string m_documentRoot;

        public ImageFileService(string documentRoot)
        {
            m_documentRoot = documentRoot;
        }

        public void Init(Photos photo, out string fullPath)
        {
            // Only a photo without a name gets one, so repeated calls for the same photo resolve
            // to the same file; the name is a 32-hex-digit GUID plus .jpg whatever the real
            // content type.
            if (string.IsNullOrEmpty(photo.FileNameImage))
                photo.FileNameImage = Guid.NewGuid().ToString("N") + ".jpg";
            var dir = Path.Combine(m_documentRoot, Setting.Instance.PhotoStroragePath);
            // Creates the storage folder on demand; the call also succeeds when the folder already
            // exists.
            Directory.CreateDirectory(dir);
            fullPath = Path.Combine(dir, photo.FileNameImage);
        }
    }

    /// <summary>
    /// Fotky v databazi (Photos.Data) nebo na disku (FileNameImage, HashImage)
    /// </summary>
    public class ImageManager : IImageManager
    {
        private const int TableWidth = 200;
        private const int TableHeight = 80;
        private const int ThumbWidth = 320;
        private const int ThumbHeight = 240;
        private const string ThumbContentType = "image/jpeg";

        private readonly IImageHasher m_hasher;
        private readonly IImageFileService m_fileService;

        public ImageManager(string documentRoot, IImageHasher hasher, IImageFileService fileService)
        {
            m_hasher = hasher;
            m_fileService = fileService;
        }

        public byte[] GetSmallImageForTable(int idBike, out string contentType)
        {
            contentType = null;
            using (var db = Helper.GetModel())
            {
                // The photo with the lowest Index is the bike's table picture; Index is a string,
                // so the order is textual and "10" comes before "2".
                var photo = db.Photos.Where(p => p.IDBike == idBike).OrderBy(p => p.Index).FirstOrDefault();
                if (photo == null)
                    return null;
                contentType = ThumbContentType;
                // Scaled to the 200 by 80 table size, which is why the thumbnail JPEG content type
                // is reported rather than the stored one.
                return Scale(ReadData(photo), TableWidth, TableHeight);
            }
        }

        public byte[] GetImageThumb(int idBike, string index, out string contentType)
        {
            var data = GetFullImage(idBike, index, out contentType);
            if (data == null)
                return null;
            contentType = ThumbContentType;
            // The full image is loaded first, so a missing photo yields null with contentType
            // still null.
            return GetImageThumb(data);
        }

        public byte[] GetFullImage(int idBike, string index, out string contentType)
        {
            contentType = null;
            using (var db = Helper.GetModel())
            {
                // SingleOrDefault throws if two photos of one bike share an Index.
                var photo = db.Photos.SingleOrDefault(p => p.IDBike == idBike && p.Index == index);
                if (photo == null)
                    return null;
                contentType = photo.ContentType;
                return ReadData(photo);
            }
        }

        public byte[] GetImageThumb(byte[] buff)
        {
            return Scale(buff, ThumbWidth, ThumbHeight);
        }

        /// <summary>
        /// Applies the upload cache to the bike's photo collection: deleted entries remove both row
        /// and file, and the others update the photo with the same Index or add a new one. Nothing
        /// is saved here; the caller's SaveChanges commits the changes.
        /// </summary>
        public void PhotosSaveData(ImageUploadCache.ItemImages photos, Database.Bikes data, bikesEntity dbContext)
        {
            if (photos == null)
                return;
            foreach (var img in photos.Images)
            {
                var photo = data.Photos.SingleOrDefault(p => p.Index == img.Index);
                if (img.Deleted)
                {
                    if (photo != null)
                    {
                        // The file goes first, while FileNameImage is still known; removing from
                        // the DbSet marks the row for deletion when the context saves.
                        DeleteFile(photo);
                        data.Photos.Remove(photo);
                        dbContext.Photos.Remove(photo);
                    }
                    // A deleted index with no stored photo is simply skipped.
                    continue;
                }
                if (photo == null)
                {
                    photo = new Photos { Index = img.Index };
                    data.Photos.Add(photo);
                }
                photo.ContentType = img.ContentType;
                SetDataPhoto(img.Buffer, photo);
            }
        }

        public void SetDataPhoto(byte[] buff, Photos dataPhoto)
        {
            // The setting is read at each save, so changing it affects new writes only; existing
            // rows are still read from wherever ReadData finds them.
            if (Setting.Instance.IsPhotosInDatabase)
            {
                dataPhoto.Data = buff;
                return;
            }
            string fullPath;
            m_fileService.Init(dataPhoto, out fullPath);
            File.WriteAllBytes(fullPath, buff);
            dataPhoto.HashImage = m_hasher.GetHash(buff);
            // An empty array rather than null is left in Data; ReadData picks the source by
            // FileNameImage, not by Data.
            dataPhoto.Data = new byte[] { };
        }

        /// <summary>
        /// Fotky kola s daty (kopie, ktere se neukladaji zpet)
        /// </summary>
        public List<Photos> LoadForSync(int idBike, bikesEntity dbContext)
        {
            // ToList runs the query first, so ReadData, which may read from disk, runs in memory
            // rather than inside the LINQ to Entities query; the new Photos objects are detached
            // copies.
            return dbContext.Photos.Where(p => p.IDBike == idBike).OrderBy(p => p.Index).ToList()
                .Select(p => new Photos
                {
                    IDPhoto = p.IDPhoto,
                    IDBike = p.IDBike,
                    ContentType = p.ContentType,
                    Index = p.Index,
                    Note = p.Note,
                    FileNameImage = p.FileNameImage,
                    HashImage = p.HashImage,
                    Data = ReadData(p),
                }).ToList();
        }

        private byte[] ReadData(Photos photo)
        {
            // An empty file name marks a photo stored inline.
            if (string.IsNullOrEmpty(photo.FileNameImage))
                return photo.Data;
            string fullPath;
            // Here the name is already set, so Init only resolves the path.
            m_fileService.Init(photo, out fullPath);
            return File.ReadAllBytes(fullPath);
        }

        private void DeleteFile(Photos photo)
        {
            if (string.IsNullOrEmpty(photo.FileNameImage))
                return;
            string fullPath;
            m_fileService.Init(photo, out fullPath);
            // A missing file is tolerated, so deleting a row whose file is already gone still
            // succeeds.
            if (File.Exists(fullPath))
                File.Delete(fullPath);
        }

        private static byte[] Scale(byte[] data, int width, int height)
        {
            // Both the decoded and the scaled image are disposed once the bytes are produced.
            using (var img = Helper.byteArrayToImage(data))
            using (var scaled = Helper.ScaleImage(img, width, height))
            {
                return Helper.imageToByteArray(scaled);
            }
        }
    }
}

/*
 * Moves photo bytes stored in database rows onto disk and records a hash of each. Run makes sure
 * the destination directory exists, then MoveAll streams every Photos row whose FileNameImage is
 * null through MoveToDisc. MoveToDisc writes each row's bytes to a file, stores the hash and
 * empties Data. All row changes are committed with one SaveChanges at the end. The instance owns
 * the context returned by Helper.GetModel, which Dispose releases.
 */
using System;
using System.Linq;
using System.Web;
using Castle.Core;
using BikeGuard.Core.Database;
using System.IO;
using Castle.MicroKernel.Registration;

namespace BikeGuard.Core
{
    /// <summary>
    /// Provede presun fotek z DB na disk
    /// </summary>
    public class PhotoDiscTransferer : IDisposable
    {
        private readonly string m_photoDestPath;
        private readonly IImageHasher m_imageHasher;
        private readonly IImageFileService m_imageFileService;

        private readonly BikeGuard.Core.Database.bikesEntity m_dbContext;

        public PhotoDiscTransferer(string photoDestPath, IImageHasher imageHasher, IImageFileService imageFileService) 
        {
            m_photoDestPath = photoDestPath;
            m_imageHasher = imageHasher;
            m_imageFileService = imageFileService;
            m_dbContext = Helper.GetModel();
        }

        #region Disposing

        private bool m_disposed;

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path releases the context; the finalizer passes false and
        /// skips it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;

            if (disposing)
            {
                m_dbContext.Dispose();
            }

            m_disposed = true;
        }
        ~PhotoDiscTransferer()
        {
            Dispose(false);
        }

        #endregion Disposing

        /// <summary>
        /// The hash is computed from photo.Data before the bytes are replaced with an empty array,
        /// so this order must stay.
        /// </summary>
        private void MoveToDisc(Photos photo)
        {
            string filePath;
            // The path comes back through the out parameter; FileMode.CreateNew throws if a file
            // already exists there, which ends MoveAll before anything is saved.
            m_imageFileService.Init(photo, out filePath);

            //Zapise soubor na disk
            using (var ms = new MemoryStream(photo.Data))
            using (var fs = new FileStream(filePath, FileMode.CreateNew))
            {
                ms.WriteTo(fs);
                fs.Flush();
            }

            //Spocita hash
            photo.HashImage = m_imageHasher.GetHash(photo.Data);

            //odebere data
            photo.Data = new byte[] { };
        }

        private void MoveAll()
        {
            var toRemove = m_dbContext.Photos.Where(p => p.FileNameImage == null);
            Log.WriteInfo("PhotoDiscTransferer: " + String.Format(ViewRes.Texts.log_PhotoDiscTransferer_start, "Database", m_photoDestPath, "Photos"));
            int i = 0;
            int pos = 0;
            foreach (var photo in toRemove)
            {
                pos++;
                MoveToDisc(photo);
                // The comparison uses i before incrementing, so progress is logged every 101
                // photos, at positions 101, 202 and so on.
                if (i++ == 100)
                {
                    i = 0;
                    Log.WriteInfo(String.Format("PhotoDiscTransferer: ...{0}", pos));
                }
            }
            Log.WriteInfo(String.Format("PhotoDiscTransferer: ...{0}", pos));
            // If a photo fails earlier, no row changes are saved, but files already written stay
            // on disk.
            m_dbContext.SaveChanges();
            Log.LogToDb(ELogLevel.INFO, "PhotoDiscTransferer: " + ViewRes.Texts.log_PhotoDiscTransferer_finnish, Log.EventTypes.System);
        }

        /// <summary>
        /// True while any row still has no file name, meaning Run has more to move.
        /// </summary>
        public bool IsExistsDatabasePhotos()
        {
            return m_dbContext.Photos.Any(p => p.FileNameImage == null);
        }

        public void Run()
        {
            if (!System.IO.File.Exists(m_photoDestPath))
                System.IO.Directory.CreateDirectory(m_photoDestPath);

            MoveAll();
        }
    }
}

namespace Velsavia.DTO
{
    public class Photo
    {
        /// <summary>
        /// content type of Image
        /// </summary>
        public string ContentType { get; set; }
        /// <summary>
        /// Content of media file
        /// </summary>
        public byte[] Image { get; set; }
        /// <summary>
        /// Note of media file
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// Index of photo inside the group
        /// </summary>
        public int Index { get; set; }
    }
}

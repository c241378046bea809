namespace ZalviRia.ServiceContracts
{
    using System.Threading.Tasks;

    /// <summary>
    /// Builds a photo-TAN image at filePath from encoded content, either through an online service
    /// or locally.
    /// </summary>
    public interface IEvvizaExtensions
    {
        /// <summary>
        /// ONLINE mode
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="encodedContent"></param>
        Task<bool> CreatePhotoTanOnline(string filePath, string encodedContent);
        /// <summary>
        /// OFFLINE File Mode
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="encodedContent"></param>
        bool CreatePhotoTanLocally(string filePath, string encodedContent);
    }
}

namespace ZalviRia.ServiceContracts
{
    /// <summary>
    /// Implement file sharing
    /// Currently used for Avaloq ServerID+Password files
    /// </summary>
    public interface IFileSharing
    {
        /// <summary>
        /// Method to be used in conjunction with http request
        /// </summary>
        /// <param name="urlContent"></param>
        void ShareUrlToFtx(string urlContent);

        /// <summary>
        /// Method to share actual (remote) files e.g. PDF
        /// </summary>
        /// <param name="fileUrlWithName"></param>
        void ShareFileFromLocation(string fileUrlWithName);

        /// <summary>
        /// Method to share actual (remote) files e.g. PDF
        /// with X, Y, width and height
        /// </summary>
        /// <param name="fileUrlWithName"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        void ShareFileFromLocation(string fileUrlWithName, float x, float y, float width, float height);
    }
}

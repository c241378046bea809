/*
 * Implements the file-sharing contract with three methods that each throw NotImplementedException,
 * so any call fails at run time.
 */
namespace ZalviRia
{
    using System;
    using ZalviRia.ServiceContracts;

    public class XFileSharing : IFileSharing
    {
        public void ShareFileFromLocation(string fileUrlWithName, float x, float y, float width, float height)
        {
            throw new NotImplementedException();
        }

        public void ShareFileFromLocation(string fileUrlWithName)
        {
            throw new NotImplementedException();
        }

        public void ShareUrlToFtx(string urlContent)
        {
            throw new NotImplementedException();
        }
    }
}

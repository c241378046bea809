/*
 * A disposable MD5 hasher that reads a whole stream into a hash.
 */
using System;
using System.IO;

namespace ZalviRia.ServiceContracts
{
    public interface IMD5 : IDisposable
    {
        byte[] ComputeHash(Stream inputStream);
    }
}

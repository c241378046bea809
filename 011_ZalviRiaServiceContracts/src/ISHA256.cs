/*
 * A disposable SHA-256 hasher that turns a string into hash bytes.
 */
using System;

namespace ZalviRia.ServiceContracts
{
    public interface ISHA256 : IDisposable
    {
        byte[] ComputeHash(string string2Hash);
    }
}

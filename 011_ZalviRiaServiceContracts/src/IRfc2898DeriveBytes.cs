/*
 * A disposable PBKDF2 deriver; GetBytes returns cb bytes derived using its Salt and
 * IterationCount.
 */
namespace ZalviRia.ServiceContracts
{
    using System;

    public interface IRfc2898DeriveBytes : IDisposable
    {
        int IterationCount { get; set; }
        byte[] Salt { get; set; }
        byte[] GetBytes(int cb);
        new int GetHashCode();
        void Reset();
    }
}

using System;
using System.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using ZalviRia;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    /// <summary>
    /// A fresh application folder per test with the platform helpers (018) and the comm
    /// module's log on it, as the FTX service hands them to the comm module.
    /// </summary>
    public class TestFolder : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ftx020-" + Guid.NewGuid().ToString("N"));
        public readonly ZalviRiaManager Platform;
        public readonly FtxLogManager Log;

        public TestFolder()
        {
            Platform = new ZalviRiaManager(Root);
            Log = new FtxLogManager(Platform, "batch.log");
        }

        public string PathOf(string name)
        {
            return Path.Combine(Root, name);
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}

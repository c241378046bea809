/*
 * Finds, terminates or reads a port for windows by class name, checks whether a file exists, and
 * starts an executable with a timeout.
 */
namespace ZalviRia.ServiceContracts
{
    public interface IUbsUsbManager
    {
        bool FileExists(string path);
        bool FindWindowExt(string className);
        void TerminateWindowExt(string className);
        int GetPort(string className);
        bool StartAndWaitForRedirector(string exePath, int timeout);
    }
}

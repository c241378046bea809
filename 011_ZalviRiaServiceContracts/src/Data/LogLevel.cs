/*
 * Ranks log severity from Debug at 1 up to Fatal at 5.
 */
namespace ZalviRia.ServiceContracts.Data
{
    public enum LogLevel
    {
        Debug = 1,

        Info,

        Warn,

        Error,

        Fatal
    }
}

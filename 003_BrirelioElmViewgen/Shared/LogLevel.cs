namespace Brirelio.Elm.Viewgen.Shared
{
    /// <summary>
    /// Viewgen's log levels; the string values are what -L takes.
    /// </summary>
    public enum LogLevel
    {
        [StringValue("OFF")]
        DISABLED,

        [StringValue("INFO")]
        INFO,

        [StringValue("ERROR")]
        ERROR
    }
}

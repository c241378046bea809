/*
 * Six reply kinds: OK and Error, each with a Continue variant, plus Number and Null.
 */
namespace ZalviRia.Mbsip
{
    public enum MbsipReplay
    {
        OK,
        OK_Continue,
        Error,
        Error_Continue,
        Number,
        Null
    }
}

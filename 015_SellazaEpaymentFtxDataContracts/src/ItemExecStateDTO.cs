/*
 * Enumerates item execution states, numbered implicitly from New at 0 through Failed at 6.
 */
namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum ItemExecStateDTO
    {
        New,
        Running,
        Done,
        DoneNoData,
        DoneWithWarning,
        DoneNoAck,
        Failed
    }
}

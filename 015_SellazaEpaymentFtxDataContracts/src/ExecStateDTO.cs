/*
 * Enumerates execution states, numbered implicitly from New at 0 through EndSession at 8.
 */
namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum ExecStateDTO
    {
        New,
        RunAttended,
        RunUnattended,
        WaitInput,
        Done,
        Failed,
        SessionIdle,
        ContinueSession,
        EndSession
    }
}

/*
 * Supplies an already completed task for callers that must return one.
 */
using System.Threading.Tasks;

namespace Sellaza.Epayment.Ftx.CommModule.Common
{
    public class AwaiterHelper
    {
        public static Task FinaliseAsync()
        {
            return Task.FromResult(0);
        }

    }
}

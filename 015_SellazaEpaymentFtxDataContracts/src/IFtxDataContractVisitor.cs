/*
 * Extends the common base visitor with nine Visit methods, one per data contract type. An
 * element's Accept casts the visitor it receives to this interface and calls the method for its
 * own type, as ProxyDTO and SessionDTO do.
 */
using Sellaza.Epayment.Common.DataContracts;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    public interface IFtxDataContractVisitor : IDataContractBaseVisitor
    {
        void VisitBatchLog(BatchLogDTO element);
        void VisitBatchLogItem(BatchLogItemDTO element);
        void VisitContract(ContractDTO element);
        void VisitContractDetail(ContractDetailDTO element);
        void VisitFileReference(FileInfoDTO element);
        void VisitMetaData(MetaDataPageDTO element);
        void VisitMetaXchange(MetaXchangeDTO element);
        void VisitProxy(ProxyDTO element);
        void VisitSession(SessionDTO element);
    }

}

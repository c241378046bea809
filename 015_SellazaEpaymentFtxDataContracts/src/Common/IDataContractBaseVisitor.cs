namespace Sellaza.Epayment.Common.DataContracts
{
    /// <summary>
    /// Marker of the visitors that DataContractBase.Accept takes; each contract family extends it.
    /// </summary>
    public interface IDataContractBaseVisitor
    {
    }
}

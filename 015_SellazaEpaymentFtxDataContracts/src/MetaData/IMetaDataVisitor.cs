/*
 * Declares twenty Handle methods, one per meta-data element type, which an implementer fills in to
 * act on each kind. The compiler picks the method from the argument's compile-time type.
 * HandleFile is overloaded for download and upload elements, so a variable typed as either one
 * reaches the matching overload. Every other element type has its own uniquely named method.
 */
namespace Sellaza.Epayment.Ftx.DataContracts.MetaData
{
    public interface IMetaDataVisitor
    {
        void HandleBase(MetaDataBaseDTO element);
        void HandleActivity(MetaDataActivityDTO element);
        void HandleBinary(MetaDataBinaryDTO element);
        void HandleBool(MetaDataBoolDTO element);
        void HandleButtons(MetaDataButtonsDTO element);
        void HandleChoice(MetaDataChoiceDTO element);
        void HandleDateTime(MetaDataDateTimeDTO element);
        void HandleDecimal(MetaDataDecimalDTO element);
        void HandleDouble(MetaDataDoubleDTO element);
        void HandleFile(MetaDataFileDownloadDTO element);
        void HandleFile(MetaDataFileUploadDTO element);
        void HandleImage(MetaDataImageDTO element);
        void HandleInt(MetaDataIntDTO element);
        void HandlePassword(MetaDataPasswordDTO element);
        void HandleShort(MetaDataShortDTO element);
        void HandleString(MetaDataStringDTO element);
        void HandleUInt(MetaDataUIntDTO element);
        void HandleUShort(MetaDataUShortDTO element);
        void HandleUrl(MetaDataUrlDTO element);
        void HandleGroup(MetaDataGroupDTO element);
    }
}

/*
 * Builds the protocol-specific part of a contract and turns it into a metadata page and back,
 * using reflection. Create picks the concrete part class from the contract's type and
 * authentication mode, then links the part back to its contract. Page and Apply both walk the
 * property set that Values returns, so every value shown on a page is one Apply can write back,
 * matched by property name only. Page titles the page with the bank name when the part's Contract
 * is set, which Create always does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.Implementation.ProcessLogic
{
    /// <summary>
    /// The protocol-specific part of a contract (017's ContractBaseDTO kinds) and its set-up page:
    /// one metadata item for each value the part carries.
    /// </summary>
    public static class ContractParts
    {
        /// <summary>A new protocol part of the kind that the contract's type and authentication mode ask for.</summary>
        public static ContractBaseDTO Create(ContractDetailDTO contract)
        {
            // A contract without an authentication method counts as user id and password, so each
            // mode-dependent case below falls to its standard kind; for example, Ebics with no
            // AuthMethod gives EbicsStandardContractDTO.
            var mode = contract.AuthMethod == null ? AuthModeDTO.UseridPassword : contract.AuthMethod.Type;
            ContractBaseDTO part;
            switch (contract.Type)
            {
                case ContractTypeDTO.InterSystem: part = new InterSysContractDTO(); break;
                // Only EbicsCert selects the certificate part; every other mode gets the standard
                // part. The cast gives both branches of the conditional one type.
                case ContractTypeDTO.Ebics: part = mode == AuthModeDTO.EbicsCert ? (ContractBaseDTO)new EbicsCertificateContractDTO() : new EbicsStandardContractDTO(); break;
                case ContractTypeDTO.UbsOfx: part = new UbsOfxContractDTO(); break;
                case ContractTypeDTO.EFinance: part = new EFinanceContractDTO(); break;
                case ContractTypeDTO.DirectNet: part = new DirectNetContractDTO(); break;
                case ContractTypeDTO.Sbs5: part = new Sbs5ContractDTO(); break;
                case ContractTypeDTO.SellazaEBanking:
                    // The modes are tested in order: SoftCert, then either hardware token mode,
                    // then Matrix or EMatrix. Any other mode yields the standard part.
                    part = mode == AuthModeDTO.SoftCert ? new SellazaEBankingSoftCertContractDTO()
                           : mode == AuthModeDTO.HwTokenConnected || mode == AuthModeDTO.HwTokenNotConnected ? new SellazaEBankingHwTokenContractDTO()
                           : mode == AuthModeDTO.Matrix || mode == AuthModeDTO.EMatrix ? new SellazaEBankingEMatrixContractDTO()
                           : (ContractBaseDTO)new SellazaEBankingStandardContractDTO();
                    break;
                case ContractTypeDTO.Finnova: part = mode == AuthModeDTO.SoftCert ? (ContractBaseDTO)new FinnovaSoftCertContractDTO() : new FinnovaStandardContractDTO(); break;
                case ContractTypeDTO.CyberIbis: part = new CyberIbisContractDTO(); break;
                case ContractTypeDTO.Sobaco: part = new SobacoContractDTO(); break;
                case ContractTypeDTO.EvvizaNet: part = new EvvizaNetContractDTO(); break;
                case ContractTypeDTO.DataLink: part = new DataLinkContractDTO(); break;
                case ContractTypeDTO.Onba: part = new OnbaContractDTO(); break;
                case ContractTypeDTO.Alsaria: part = new AlsariaContractDTO(); break;
                case ContractTypeDTO.Alvier: part = new AlvierContractDTO(); break;
                case ContractTypeDTO.YellowBill: part = new YellowBillContractDTO(); break;
                case ContractTypeDTO.Paynet: part = new PayNetContractDTO(); break;
                case ContractTypeDTO.Avaloq: part = new AvaloqContractDTO(); break;
                case ContractTypeDTO.Mbsip: part = new MbsipContractDTO(); break;
                // A type not listed here fails with NotSupportedException rather than returning
                // null.
                default: throw new NotSupportedException(string.Format("The contract type {0} has no protocol part.", contract.Type));
            }
            // The back link is what lets Page use the bank name as the page title.
            part.Contract = contract;
            return part;
        }

        /// <summary>The set-up page of the part: its text, password, flag, number and file values.</summary>
        public static MetaDataPageDTO Page(ContractBaseDTO part)
        {
            var items = new List<MetaDataBaseDTO>();
            // Only writable DataMember properties not declared on ContractBaseDTO are offered, the
            // same set Apply writes to.
            foreach (var property in Values(part))
            {
                var value = property.GetValue(part);
                MetaDataBaseDTO item;
                if (property.PropertyType == typeof(string))
                {
                    // A string value whose name contains Pass, Pwd or PrivateKey in any case
                    // becomes a password item; for example, UserPassword does. Other strings
                    // become plain text items.
                    item = IsSecret(property.Name) ? new MetaDataPasswordDTO { Data = (string)value } : new MetaDataStringDTO { Data = (string)value };
                }
                else if (property.PropertyType == typeof(bool))
                {
                    item = new MetaDataBoolDTO { Data = (bool)value };
                }
                else if (property.PropertyType == typeof(int))
                {
                    // Integers get the whole int range as bounds, so the page sets no narrower
                    // limit.
                    item = new MetaDataIntDTO { Data = (int)value, Minimum = int.MinValue, Maximum = int.MaxValue };
                }
                else if (property.PropertyType == typeof(Guid))
                {
                    // A Guid value is read as a file store id and shown as an upload item.
                    item = new MetaDataFileUploadDTO { FileStoreId = (Guid)value };
                }
                else
                {
                    // Properties of any other type, such as enums, dates or nullable values, are
                    // left off the page.
                    continue;
                }
                // The property name is both key and label, and Apply finds the property again by
                // PropertyName alone.
                item.PropertyName = property.Name;
                item.Label = property.Name;
                // Every item is optional and depends on no other item.
                item.IsOptional = true;
                item.DependsOn = new List<string>();
                items.Add(item);
            }
            // The page name is the part's class name, and the title falls back to it when the part
            // has no contract.
            return new MetaDataPageDTO { PageName = part.GetType().Name, Title = part.Contract == null ? part.GetType().Name : part.Contract.BankName, Items = items };
        }

        /// <summary>Takes the values of the pages' items into the part's values of the same name.</summary>
        public static void Apply(IEnumerable<MetaDataPageDTO> pages, ContractBaseDTO part)
        {
            // Same property set as Page, keyed by property name.
            var properties = Values(part).ToDictionary(p => p.Name);
            // Pages without items are skipped. Items with no name, or with a name the part lacks,
            // are ignored. When several items name the same property, the last one wins.
            foreach (var item in pages.Where(p => p.Items != null).SelectMany(p => p.Items).Where(i => i.PropertyName != null && properties.ContainsKey(i.PropertyName)))
            {
                var property = properties[item.PropertyName];
                if (item is MetaDataStringDTO)
                {
                    // A string item's Data is written as it is, null included, so an empty item
                    // can clear the value.
                    property.SetValue(part, ((MetaDataStringDTO)item).Data);
                }
                else if (item is MetaDataBoolDTO && ((MetaDataBoolDTO)item).Data.HasValue)
                {
                    // Flag and number items without a value leave the property unchanged.
                    property.SetValue(part, ((MetaDataBoolDTO)item).Data.Value);
                }
                else if (item is MetaDataIntDTO && ((MetaDataIntDTO)item).Data.HasValue)
                {
                    property.SetValue(part, ((MetaDataIntDTO)item).Data.Value);
                }
                else if (item is MetaDataFileDTO)
                {
                    // A file item writes its FileStoreId into the Guid property.
                    property.SetValue(part, ((MetaDataFileDTO)item).FileStoreId);
                }
            }
        }

        /// <summary>
        /// Looks at the part's runtime class and keeps properties that are writable, carry
        /// DataMember (inherited attributes count) and are not declared on ContractBaseDTO itself.
        /// </summary>
        private static IEnumerable<PropertyInfo> Values(ContractBaseDTO part)
        {
            return part.GetType().GetProperties().Where(p => p.CanWrite && p.DeclaringType != typeof(ContractBaseDTO) && p.IsDefined(typeof(DataMemberAttribute), true));
        }

        private static bool IsSecret(string name)
        {
            // A case-insensitive substring test: names such as UserPwd, passPhrase and
            // SigningPrivateKey all count as secret.
            return name.IndexOf("Pass", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Pwd", StringComparison.OrdinalIgnoreCase) >= 0
                   || name.IndexOf("PrivateKey", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}

/*
 * Builds the data objects that describe dialog pages for the UI layer: radio-button choice lists
 * from contracts, tokens or plain strings, a question dialog whose entry fields come from a
 * DialogView, and a confirmation page, each with a Cancel and an OK button. Choice items and most
 * buttons get keys from GetGuid, which writes a small index into bytes 6 and 7 of an otherwise
 * random GUID. The question dialog instead uses two fixed button GUIDs built from a text template.
 * The lookup helpers work the other way round, finding an item in a page's item list by its
 * PropertyName, and no member keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Common.UI
{
    /// <summary>
    /// Static helpers only; each builder returns a freshly built object graph, so callers may
    /// change the result without affecting later calls.
    /// </summary>
    public static class MetaXchangeConverter
    {
        /// <summary>
        /// Turns each contract into one radio item whose display text is the contract's Value, in
        /// list order, under the fixed property name "ContractList".
        /// </summary>
        public static MetaDataChoiceDTO GetMetaDataChoice(List<ContractCollection> contracts)
        {
            MetaDataChoiceDTO choice = new MetaDataChoiceDTO();
            choice.UseRadioButtons = true;
            choice.PropertyName = "ContractList";
            choice.Label = StringResource.DirectNet_ContractChoice;
            choice.Items = new List<MetaDataChoiceDTO.Item>();

            // The key of item i embeds i + 200, so the first contract carries 200, the second 201,
            // and so on, well away from the 0 and 1 used for the OK and Cancel keys. Because the
            // rest of each GUID is random, the same list yields different keys on every call.
            for (short i = 0; i < contracts.Count; i++)
            {
                MetaDataChoiceDTO.Item item = new MetaDataChoiceDTO.Item();
                item.Key = GetGuid((short)(i + 200));
                item.Name = contracts[i].Value;
                choice.Items.Add(item);
            }

            return choice;
        }

        /// <summary>
        /// Same construction as the contract overload, but the caller supplies the display strings,
        /// the property name and the label; an empty array gives a choice with no items.
        /// </summary>
        public static MetaDataChoiceDTO GetMetaDataChoice(string[] items, string propertyName, string label)
        {
            MetaDataChoiceDTO choice = new MetaDataChoiceDTO();
            choice.UseRadioButtons = true;
            choice.PropertyName = propertyName;
            choice.Label = label;
            choice.Items = new List<MetaDataChoiceDTO.Item>();

            for (short i = 0; i < items.Length; i++)
            {
                MetaDataChoiceDTO.Item item = new MetaDataChoiceDTO.Item();
                item.Key = GetGuid((short)(i + 200));
                item.Name = items[i];
                choice.Items.Add(item);
            }

            return choice;
        }

        /// <summary>
        /// Token variant: items show each token's Value under the property name "TokenList", and
        /// the label is left empty.
        /// </summary>
        public static MetaDataChoiceDTO GetMetaDataChoice(List<Token> tokenList)
        {
            MetaDataChoiceDTO choice = new MetaDataChoiceDTO();
            choice.UseRadioButtons = true;
            choice.PropertyName = "TokenList";
            choice.Label = string.Empty;
            choice.Items = new List<MetaDataChoiceDTO.Item>();

            for (short i = 0; i < tokenList.Count; i++)
            {
                MetaDataChoiceDTO.Item item = new MetaDataChoiceDTO.Item();
                item.Key = GetGuid((short)(i + 200));
                item.Name = tokenList[i].Value;
                choice.Items.Add(item);
            }

            return choice;
        }

        /// <summary>
        /// Wraps the contract choice in a page with no page name, giving a one-item page plus
        /// Cancel and OK buttons.
        /// </summary>
        public static MetaXchangeDTO GetMetaXchange(List<ContractCollection> contracts)
        {
            MetaXchangeDTO metaXchange = new MetaXchangeDTO();
            metaXchange.MetaPage = new MetaDataPageDTO();
            metaXchange.MetaPage.PageName = string.Empty;
            metaXchange.MetaPage.Title = "Kommunikation - Wahl 'Contract'";

            metaXchange.MetaPage.Items = new List<MetaDataBaseDTO>();
            var metaContractsChoice = GetMetaDataChoice(contracts);
            metaXchange.MetaPage.Items.Add(metaContractsChoice);

            // Config buttons for meta page
            metaXchange.Buttons = new MetaDataButtonsDTO();
            // Cancel is added before OK, so the buttons list keeps that order, and the same two
            // objects are also referenced as Cancel and Default.
            metaXchange.Buttons.Items = new List<MetaDataChoiceDTO.Item>();
            var cancelButtonItem = new MetaDataChoiceDTO.Item();
            // Cancel embeds 1 and OK embeds 0 in bytes 6 and 7; like the item keys, these button
            // GUIDs differ on every call.
            cancelButtonItem.Key = GetGuid(1);
            cancelButtonItem.Name = StringResource.CancelDialogText;
            var okButtonItem = new MetaDataChoiceDTO.Item();
            okButtonItem.Key = GetGuid(0);
            okButtonItem.Name = "OK";
            metaXchange.Buttons.Items.Add(cancelButtonItem);
            metaXchange.Buttons.Items.Add(okButtonItem);
            metaXchange.Buttons.Cancel = cancelButtonItem;
            metaXchange.Buttons.Default = okButtonItem;
            return metaXchange;
        }

        /// <summary>
        /// Generic page for an arbitrary string list; page name and title are both empty, and the
        /// choice takes the caller's property name and label.
        /// </summary>
        public static MetaXchangeDTO GetMetaXchange(string[] items, string propertyName, string label)
        {
            MetaXchangeDTO metaXchange = new MetaXchangeDTO();
            metaXchange.MetaPage = new MetaDataPageDTO();
            metaXchange.MetaPage.PageName = string.Empty;
            metaXchange.MetaPage.Title = string.Empty;

            metaXchange.MetaPage.Items = new List<MetaDataBaseDTO>();
            var metaContractsChoice = GetMetaDataChoice(items, propertyName, label);
            metaXchange.MetaPage.Items.Add(metaContractsChoice);

            // Config buttons for meta page
            metaXchange.Buttons = new MetaDataButtonsDTO();
            metaXchange.Buttons.Items = new List<MetaDataChoiceDTO.Item>();
            var cancelButtonItem = new MetaDataChoiceDTO.Item();
            cancelButtonItem.Key = GetGuid(1);
            cancelButtonItem.Name = StringResource.CancelDialogText;
            var okButtonItem = new MetaDataChoiceDTO.Item();
            okButtonItem.Key = GetGuid(0);
            okButtonItem.Name = "OK";
            metaXchange.Buttons.Items.Add(cancelButtonItem);
            metaXchange.Buttons.Items.Add(okButtonItem);
            metaXchange.Buttons.Cancel = cancelButtonItem;
            metaXchange.Buttons.Default = okButtonItem;
            return metaXchange;
        }

        /// <summary>
        /// Unlike the other choice pages, this one has a fixed page name, set in the initializer
        /// together with the title and an empty item list that is then filled.
        /// </summary>
        public static MetaXchangeDTO GetMetaXchange(List<Token> tokenList)
        {
            MetaXchangeDTO metaXchange = new MetaXchangeDTO();
            metaXchange.MetaPage = new MetaDataPageDTO
                                   {
                                       PageName = "DirectNetTokenChoice",
                                       Title = "Kommunikation - Wahl 'Token'",
                                       Items = new List<MetaDataBaseDTO>()
                                   };
            var metaContractsChoice = GetMetaDataChoice(tokenList);
            metaXchange.MetaPage.Items.Add(metaContractsChoice);

            // Config buttons for meta page
            metaXchange.Buttons = new MetaDataButtonsDTO();
            metaXchange.Buttons.Items = new List<MetaDataChoiceDTO.Item>();
            var cancelButtonItem = new MetaDataChoiceDTO.Item();
            cancelButtonItem.Key = GetGuid(1);
            cancelButtonItem.Name = StringResource.CancelDialogText;
            var okButtonItem = new MetaDataChoiceDTO.Item();
            okButtonItem.Key = GetGuid(0);
            okButtonItem.Name = "OK";
            metaXchange.Buttons.Items.Add(cancelButtonItem);
            metaXchange.Buttons.Items.Add(okButtonItem);
            metaXchange.Buttons.Cancel = cancelButtonItem;
            metaXchange.Buttons.Default = okButtonItem;
            return metaXchange;
        }

        /// <summary>
        /// Builds the question dialog from the dialog description: page name and title come from
        /// dialogData, the items from GetPageItems, and the buttons use the fixed GUIDs instead of
        /// GetGuid, so their keys are the same on every call.
        /// </summary>
        public static MetaXchangeDTO GetMetaXchange(QuestionType questionType, DialogView dialogData, string partnerMessage)
        {
            MetaXchangeDTO metaXchange = new MetaXchangeDTO();
            metaXchange.MetaPage = new MetaDataPageDTO();
            metaXchange.MetaPage.PageName = dialogData.PageName;
            metaXchange.MetaPage.Title = dialogData.PageTitle;
            metaXchange.Buttons = new MetaDataButtonsDTO();
            metaXchange.Buttons.Items = new List<MetaDataChoiceDTO.Item>();
            // Radio-button display is switched off explicitly for the button row, which only this
            // builder does.
            metaXchange.Buttons.UseRadioButtons = false;

            MetaDataChoiceDTO.Item item = new MetaDataChoiceDTO.Item();
            // The single item variable is reused: after Cancel is registered, a new object is
            // created for OK, so Cancel and Default refer to different items.
            item.Key = BUTTON_CANCEL_KEY;
            item.Name = StringResource.CancelDialogText;
            metaXchange.Buttons.Items.Add(item);
            metaXchange.Buttons.Cancel = item;

            item = new MetaDataChoiceDTO.Item();
            item.Key = BUTTON_OK_KEY;
            item.Name = "OK";
            metaXchange.Buttons.Items.Add(item);
            metaXchange.Buttons.Default = item;

            // The page items are attached last, after the buttons have been set up.
            metaXchange.MetaPage.Items = GetPageItems(questionType, dialogData, partnerMessage);

            return metaXchange;
        }

        /// <summary>
        /// Returns null when the list is null or no item has the requested PropertyName; otherwise
        /// the first match, which must be a MetaDataChoiceDTO or the cast throws
        /// InvalidCastException.
        /// </summary>
        public static MetaDataChoiceDTO GetMetaDataChoiceDto(List<MetaDataBaseDTO> list, string propertyName)
        {
            if (list == null)
            {
                return null;
            }
            
            IEnumerable<MetaDataBaseDTO> first = list.Where(item => item.PropertyName == propertyName);
            // The filtered sequence is turned into an array once, so the Any check and the cast
            // that follows do not run the Where predicate twice.
            var metaDataBases = first as MetaDataBaseDTO[] ?? first.ToArray();
            if (!metaDataBases.Any())
            {
                return null;
            }
                
            // Only the first element is cast, so a later match of another type does not cause an
            // error.
            return metaDataBases.Cast<MetaDataChoiceDTO>().FirstOrDefault();
        }

        /// <summary>
        /// Same lookup as for choices, but the first item with that PropertyName must be a
        /// MetaDataPasswordDTO.
        /// </summary>
        public static MetaDataPasswordDTO GetMetaDataPasswordDTO(List<MetaDataBaseDTO> list, string propertyName)
        {
            if (list == null)
            {
                return null;
            }
            
            IEnumerable<MetaDataBaseDTO> first = list.Where(item => item.PropertyName == propertyName);
            var metaDataBases = first as MetaDataBaseDTO[] ?? first.ToArray();
            if (!metaDataBases.Any())
            {
                return null;
            }
                
            return metaDataBases.Cast<MetaDataPasswordDTO>().FirstOrDefault();
        }

        /// <summary>
        /// Same lookup for a top-level MetaDataStringDTO; returns null for a null list or no match.
        /// </summary>
        public static MetaDataStringDTO GetMetaDataStringDTO(List<MetaDataBaseDTO> list, string propertyName)
        {
            if (list == null)
            {
                return null;
            }
            
            IEnumerable<MetaDataBaseDTO> first = list.Where(item => item.PropertyName == propertyName);
            var metaDataBases = first as MetaDataBaseDTO[] ?? first.ToArray();
            if (!metaDataBases.Any())
            {
                return null;
            }
                
            return metaDataBases.Cast<MetaDataStringDTO>().FirstOrDefault(); 
        }

        /// <summary>
        /// Looks one level down: it finds the group by its own PropertyName, then searches only
        /// that group's Items for a string item with the inner property name.
        /// </summary>
        public static MetaDataStringDTO GetMetaDataStringDTO(List<MetaDataBaseDTO> list, string groupPropertyName, string propertyName)
        {
            if (list == null)
            {
                return null;
            }
            
            // First throws InvalidOperationException when no group has that name, while a group
            // without a matching string item yields null.
            return list.OfType<MetaDataGroupDTO>()
                .First(d => d.PropertyName == groupPropertyName).Items
                .OfType<MetaDataStringDTO>()
                .FirstOrDefault(d => d.PropertyName == propertyName);
        }

        /// <summary>
        /// Confirmation page: a single informational item carries the text as its label, with the
        /// usual Cancel and OK buttons keyed by GetGuid.
        /// </summary>
        public static MetaXchangeDTO GetConfirmationMetaXchange(string title, string text)
        {
            MetaXchangeDTO metaXchange = new MetaXchangeDTO();
            metaXchange.MetaPage = new MetaDataPageDTO();
            metaXchange.MetaPage.PageName = "EvvizaConfirmation";
            metaXchange.MetaPage.Title = title;

            metaXchange.MetaPage.Items = new List<MetaDataBaseDTO>();
            // A plain MetaDataBaseDTO is used rather than an input type, so the text is shown as
            // information and nothing is entered.
            var messageDTO = new MetaDataBaseDTO();
            messageDTO.Label = text;
            messageDTO.PropertyName = "Info";
            metaXchange.MetaPage.Items.Add(messageDTO);

            // Config buttons for meta page
            metaXchange.Buttons = new MetaDataButtonsDTO();
            metaXchange.Buttons.Items = new List<MetaDataChoiceDTO.Item>();
            var cancelButtonItem = new MetaDataChoiceDTO.Item();
            cancelButtonItem.Key = GetGuid(1);
            cancelButtonItem.Name = StringResource.CancelDialogText;
            var okButtonItem = new MetaDataChoiceDTO.Item();
            okButtonItem.Key = GetGuid(0);
            okButtonItem.Name = "OK";
            metaXchange.Buttons.Items.Add(cancelButtonItem);
            metaXchange.Buttons.Items.Add(okButtonItem);
            metaXchange.Buttons.Cancel = cancelButtonItem;
            metaXchange.Buttons.Default = okButtonItem;

            return metaXchange;
        }

        #region [Private methods]

        /// <summary>
        /// Builds the question page items in a fixed order: info text, optional challenge, field 1,
        /// field 2, field 3, then the photoTAN image. ParametersCount gates only fields 1 and 3;
        /// field 2 is always considered. A property type other than Text or one of the two password
        /// types adds nothing.
        /// </summary>
        private static List<MetaDataBaseDTO> GetPageItems(QuestionType questionType, DialogView dialogData, string partnerMessage)
        {
            var metaItems = new List<MetaDataBaseDTO>();
            MetaDataBaseDTO metaItem;
            MetaDataStringDTO stringMetaItem = null;
            MetaDataPasswordDTO passwordMetaItem = null;

            // Info message
            metaItem = new MetaDataBaseDTO();
            // The partner message is always the first item, even when it is null or empty.
            metaItem.Label = partnerMessage;
            metaItem.PropertyName = "Info";
            metaItems.Add(metaItem);

            // Challenge
            string challenge = GetChallenge(partnerMessage);
            // A challenge exists only when the message contains text inside square brackets, and
            // that text is offered prefilled in a "Challenge" string field.
            if (!string.IsNullOrEmpty(challenge))
            {
                stringMetaItem = new MetaDataStringDTO();
                stringMetaItem.PropertyName = "Challenge";
                stringMetaItem.Label = "Eingabe";
                stringMetaItem.Data = challenge;
                metaItems.Add(stringMetaItem);
            }

            // Field 1 appears only when at least two parameters are declared; with ParametersCount
            // of 1, only field 2 and possibly the image are added.
            if (dialogData.ParametersCount > 1)
            {
                switch (dialogData.Property1Type)
                {
                    case MetaDataItemType.Text:
                        stringMetaItem = new MetaDataStringDTO();
                        stringMetaItem.PropertyName = dialogData.Property1Name;
                        stringMetaItem.Label = dialogData.Property1Label;
                        metaItems.Add(stringMetaItem);
                        break;

                    case MetaDataItemType.PasswordWithConfirm:
                    case MetaDataItemType.PasswordWithoutConfirm:
                        passwordMetaItem = new MetaDataPasswordDTO();
                        passwordMetaItem.PropertyName = dialogData.Property1Name;
                        passwordMetaItem.Label = dialogData.Property1Label;
                        // Password fields accept 6 to 63 characters and leave the regular
                        // expression empty, the same limits for all three property slots.
                        passwordMetaItem.MaximumLength = 63;
                        passwordMetaItem.MinimumLength = 6;
                        // A second label, for the confirmation entry, is set only for
                        // PasswordWithConfirm; PasswordWithoutConfirm gets an empty string.
                        passwordMetaItem.SecondLabel = dialogData.Property1Type == MetaDataItemType.PasswordWithConfirm ? dialogData.Property1SndLabel : string.Empty;
                        passwordMetaItem.RegEx = string.Empty;
                        metaItems.Add(passwordMetaItem);
                        break;
                }
            }

            // Field 2 is not gated by ParametersCount and sets the read-only and optional flags
            // explicitly, so a Text or password type here always yields a required, editable
            // field.
            switch (dialogData.Property2Type)
            {
                case MetaDataItemType.Text:
                    stringMetaItem = new MetaDataStringDTO();
                    stringMetaItem.PropertyName = dialogData.Property2Name;
                    stringMetaItem.Label = dialogData.Property2Label;
                    stringMetaItem.MinimumLength = 0;
                    stringMetaItem.IsOptional = false;
                    stringMetaItem.IsReadOnly = false;
                    metaItems.Add(stringMetaItem);
                    break;

                case MetaDataItemType.PasswordWithConfirm:
                case MetaDataItemType.PasswordWithoutConfirm:
                    passwordMetaItem = new MetaDataPasswordDTO();
                    passwordMetaItem.PropertyName = dialogData.Property2Name;
                    passwordMetaItem.Label = dialogData.Property2Label;
                    passwordMetaItem.MaximumLength = 63;
                    passwordMetaItem.MinimumLength = 6;
                    passwordMetaItem.IsReadOnly = false;
                    passwordMetaItem.IsOptional = false;
                    passwordMetaItem.SecondLabel = dialogData.Property2Type == MetaDataItemType.PasswordWithConfirm ? dialogData.Property2SndLabel : string.Empty;
                    passwordMetaItem.RegEx = string.Empty;
                    metaItems.Add(passwordMetaItem);
                    break;
            }

            // Field 3 appears only when more than two parameters are declared; as text it becomes
            // optional when IsProperty3Required is false.
            if (dialogData.ParametersCount > 2)
            {
                switch (dialogData.Property3Type)
                {
                    case MetaDataItemType.Text:
                        stringMetaItem = new MetaDataStringDTO();
                        stringMetaItem.PropertyName = dialogData.Property3Name;
                        stringMetaItem.Label = dialogData.Property3Label;
                        stringMetaItem.IsOptional = !dialogData.IsProperty3Required;
                        metaItems.Add(stringMetaItem);
                        break;

                    case MetaDataItemType.PasswordWithConfirm:
                    case MetaDataItemType.PasswordWithoutConfirm:
                        passwordMetaItem = new MetaDataPasswordDTO();
                        passwordMetaItem.PropertyName = dialogData.Property3Name;
                        passwordMetaItem.Label = dialogData.Property3Label;
                        passwordMetaItem.MaximumLength = 63;
                        passwordMetaItem.MinimumLength = 6;
                        passwordMetaItem.SecondLabel = dialogData.Property3Type == MetaDataItemType.PasswordWithConfirm ? dialogData.Property3SndLabel : string.Empty;
                        passwordMetaItem.RegEx = string.Empty;
                        metaItems.Add(passwordMetaItem);
                        break;
                }
            }

            // For a photoTAN question a read-only image item is appended, pointing at
            // dialogData.ImageFileId.
            if (questionType == QuestionType.PhotoTan)
            {
                MetaDataImageDTO photoTanItem = new MetaDataImageDTO();
                photoTanItem.InfoText = "Sicherheitscode, den ihr Gerät nach dem Scannen des Mosaiks anzeigt.";
                photoTanItem.IsReadOnly = true;
                // The image reuses the label of property 3, so it takes that label even when field
                // 3 itself was not added.
                photoTanItem.Label = dialogData.Property3Label;
                photoTanItem.PropertyName = "PhotoTanMosaic";
                photoTanItem.ImageFile = dialogData.ImageFileId;
                metaItems.Add(photoTanItem);
            }

            return metaItems;
        }

        /// <summary>
        /// Extracts the text between the first '[' and the next ']' after it. For "Enter [4711]
        /// now", '[' is at 6, so beginIndex is 7, ']' is at 11, and the result is "4711".
        /// </summary>
        private static string GetChallenge(string partnerMessage)
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(partnerMessage))
            {
                return result;
            }

            // IndexOf returns -1 when there is no '[', and adding 1 turns that into 0, which the
            // next check treats as not found.
            int beginIndex = partnerMessage.IndexOf('[') + 1;
            if (beginIndex == 0)
            {
                return result;
            }

            // The search starts after the '[', so with "a]b[c]" the earlier ']' is skipped and the
            // result is "c".
            int endIndex = partnerMessage.IndexOf(']', beginIndex);
            if (endIndex == -1)
            {
                return result;
            }

            // An empty bracket pair such as "[]" gives an empty result, which the caller treats
            // the same as no challenge.
            result = partnerMessage.Substring(beginIndex, endIndex - beginIndex);
            return result;
        }

        #endregion

        //------------------------------------------------------------------

        #region [GUIDs begin]

        public const string BUTTON_GUID_TEMPLATE = "DA0D1E27-F238-{0}-ABCF-C79B724EF410";
        /// <summary>
        /// The template's placeholder fills the third GUID group, so OK and Cancel get fixed keys
        /// that differ only in that group and are the same on every run.
        /// </summary>
        public static readonly Guid BUTTON_OK_KEY = new Guid(string.Format(BUTTON_GUID_TEMPLATE, "0000"));
        public static readonly Guid BUTTON_CANCEL_KEY = new Guid(string.Format(BUTTON_GUID_TEMPLATE, "0001"));

        /// <summary>
        /// Returns a random GUID whose bytes 6 and 7 carry the given index; all other bytes differ
        /// on every call.
        /// </summary>
        public static Guid GetGuid(short index)
        {
            return new Guid(GetGuidByteArray(index));
        }

        private static byte[] GetGuidByteArray(short index)
        {
            // BitConverter produces the two bytes in the machine's byte order; on a little-endian
            // machine 200 gives 0xC8 followed by 0x00.
            byte[] indexData = BitConverter.GetBytes(index);
            byte[] result = Guid.NewGuid().ToByteArray();
            // Only bytes 6 and 7 of the random byte array are overwritten, leaving the other
            // fourteen random bytes as they are.
            result[6] = indexData[0];
            result[7] = indexData[1];
            return result;
        }
 
        #endregion
    }
}

/*
 * Checks how MetaXchangeConverter turns a DialogView, or a list of choices, into a MetaXchangeDTO
 * page with OK and Cancel buttons, and how its typed getters find fields by property name.
 * DialogManager.GetIndex decodes the index carried in a choice key.
 */
using System;
using System.Linq;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.DataContracts;
using Xunit;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    public class MetaXchangeConverterTests
    {
        [Fact]
        public void DialogBecomesAPageAndTheAnswersAreReadBack()
        {
            // Three properties: a text field, a password with confirmation and an optional text
            // field.
            var view = new DialogView
            {
                ParametersCount = 3, PageName = "Login", PageTitle = "Anmeldung",
                Property1Name = "txtP1", Property1Type = MetaDataItemType.Text, Property1Label = "Vertrag",
                Property2Name = "pwdP2", Property2Type = MetaDataItemType.PasswordWithConfirm, Property2Label = "Passwort", Property2SndLabel = "Bestätigen",
                Property3Name = "txtB3", Property3Type = MetaDataItemType.Text, IsProperty3Required = false
            };

            // The bracketed part of the question text, 4711, becomes a Challenge item placed after
            // Info and before the view's properties.
            var mx = MetaXchangeConverter.GetMetaXchange(QuestionType.ContractAndPasswordAndUserId, view, "Bitte [4711] eingeben");

            Assert.Equal(new[] { "Info", "Challenge", "txtP1", "pwdP2", "txtB3" }, mx.MetaPage.Items.Select(i => i.PropertyName));
            Assert.Equal("4711", MetaXchangeConverter.GetMetaDataStringDTO(mx.MetaPage.Items, "Challenge").Data);
            var password = MetaXchangeConverter.GetMetaDataPasswordDTO(mx.MetaPage.Items, "pwdP2");
            Assert.Equal("Bestätigen", password.SecondLabel);
            // The password gets a minimum length of 6, although the view sets none.
            Assert.Equal(6, password.MinimumLength);
            Assert.True(MetaXchangeConverter.GetMetaDataStringDTO(mx.MetaPage.Items, "txtB3").IsOptional);
            Assert.Equal(MetaXchangeConverter.BUTTON_OK_KEY, mx.Buttons.Default.Key);
            Assert.Equal(MetaXchangeConverter.BUTTON_CANCEL_KEY, mx.Buttons.Cancel.Key);

            // Read back: what the user typed, nothing for a missing field, and a field of the
            // other kind is refused.
            password.Data = "geheim1";
            Assert.Equal("geheim1", MetaXchangeConverter.GetMetaDataPasswordDTO(mx.MetaPage.Items, "pwdP2").Data);
            Assert.Null(MetaXchangeConverter.GetMetaDataStringDTO(mx.MetaPage.Items, "nope"));
            // Asking for a password item under a text item's name throws InvalidCastException,
            // while an unknown name gives null.
            Assert.Throws<InvalidCastException>(() => MetaXchangeConverter.GetMetaDataPasswordDTO(mx.MetaPage.Items, "txtP1"));
        }

        [Fact]
        public void ChoiceKeysCarryTheIndexOfTheChosenItem()
        {
            var mx = MetaXchangeConverter.GetMetaXchange(new[] { "A", "B", "C" }, "Auswahl", "Bitte wählen");
            var choice = MetaXchangeConverter.GetMetaDataChoiceDto(mx.MetaPage.Items, "Auswahl");

            // Choice keys decode to their positions 0, 1 and 2 in list order.
            Assert.Equal(new short[] { 0, 1, 2 }, choice.Items.Select(i => DialogManager.GetIndex(i.Key)));
            // Buttons carry indexes 0 and 1, which read as "no selection".
            Assert.True(DialogManager.GetIndex(mx.Buttons.Cancel.Key) < 0);
            Assert.True(DialogManager.GetIndex(mx.Buttons.Default.Key) < 0);
            // A null item list gives null instead of throwing.
            Assert.Null(MetaXchangeConverter.GetMetaDataChoiceDto(null, "Auswahl"));
        }
    }
}

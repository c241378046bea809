/*
 * Drives DialogManager's login and confirmation dialogs against FtxIntraFake, which plays the
 * user's side. UserAnswers registers two operations. NeedUserInput captures the page, buttons and
 * semaphore that the manager sends. GetUserInput fills the captured text fields, picks a button
 * and returns that same object. GetUserInput reads _asked, so NeedUserInput must come first, and
 * the first test checks that order through the recorded calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Xunit;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    public class DialogManagerTests : IDisposable
    {
        private readonly TestFolder _folder = new TestFolder();
        private readonly FtxIntraFake _intra = new FtxIntraFake();
        private readonly BatchLogDTO _batchLog = new BatchLogDTO { Id = Guid.NewGuid() };
        /// <summary>
        /// Set by the NeedUserInput answer and read by GetUserInput; it stays null until the
        /// manager has asked.
        /// </summary>
        private MetaXchangeDTO _asked;

        public void Dispose()
        {
            _folder.Dispose();
        }

        private static ContractDetailDTO Contract(string number)
        {
            // Every contract uses user id and password authentication, so only the number differs
            // between tests.
            return new ContractDetailDTO { Id = Guid.NewGuid(), Number = number, AuthMethod = new AuthenticationMethodDTO { Type = AuthModeDTO.UseridPassword } };
        }

        /// <summary>The user's side: fills the asked fields and presses a button.</summary>
        private void UserAnswers(Dictionary<string, string> values, bool ok)
        {
            _intra.On("NeedUserInput", a =>
            {
                _asked = new MetaXchangeDTO { MetaPage = (MetaDataPageDTO)a[1], Buttons = (MetaDataButtonsDTO)a[2], Semaphore = (string)a[3] };
                return FtxIntraFake.Done();
            });
            _intra.On("GetUserInput", a =>
            {
                // Fields missing from values keep what the manager put there. The answer is the
                // captured object itself, so the manager reads back values filled in place.
                foreach (var item in _asked.MetaPage.Items.OfType<MetaDataStringDTO>())
                {
                    string value;
                    if (values.TryGetValue(item.PropertyName, out value))
                    {
                        item.Data = value;
                    }
                }
                // Data set to the Default button means OK, and Data set to the Cancel button means
                // the user cancelled.
                _asked.Buttons.Data = ok ? _asked.Buttons.Default : _asked.Buttons.Cancel;
                return FtxIntraFake.Done(_asked);
            });
        }

        [Fact]
        public async Task AsksForContractAndPasswordAndReadsTheAnswerBack()
        {
            UserAnswers(new Dictionary<string, string> { { "txtP1", "4711" }, { "pwdP2", "geheim1" } }, true);
            var dialog = new DialogManager(_intra.Service, _folder.Log);

            var answer = await dialog.GetUserIdAndPasswordTask(LogType.LogByBatchLogId, 0, null, Contract("Empty"), _batchLog);

            Assert.Equal("4711", answer.UserId);
            Assert.Equal("geheim1", answer.Password);
            Assert.False(answer.IsCanceled);
            // The page asks for the contract as text and the password as a password field, with the
            // labels from the module's resources.
            Assert.Equal("Kommunikation - Anmeldung", _asked.MetaPage.Title);
            Assert.IsType<MetaDataPasswordDTO>(_asked.MetaPage.Items.Single(i => i.PropertyName == "pwdP2"));
            // The semaphore starts with the Global\ prefix followed by the batch log id.
            Assert.StartsWith(@"Global\" + _batchLog.Id, _asked.Semaphore);
            Assert.Equal(new[] { "NeedUserInput", "GetUserInput" }, _intra.Calls.Select(c => c.Key));
        }

        [Fact]
        public async Task CancelGivesNoAnswerAndAMissingReplyFails()
        {
            UserAnswers(new Dictionary<string, string> { { "pwdP2", "geheim1" } }, false);
            var dialog = new DialogManager(_intra.Service, _folder.Log);

            // Attempt 1 with a previous answer and a real contract number. The user presses
            // Cancel, so IsCanceled is set and no password comes back, even though one was typed.
            var answer = await dialog.GetUserIdAndPasswordTask(LogType.LogByBatchLogId, 1, "falsch", Contract("4711"), _batchLog);

            Assert.True(answer.IsCanceled);
            Assert.Null(answer.Password);

            // Replacing the GetUserInput answer with a null reply makes GetUserInputByFtxIntraTask
            // throw a plain Exception instead of returning null.
            _intra.On("GetUserInput", a => FtxIntraFake.Done<MetaXchangeDTO>(null));
            var ex = await Assert.ThrowsAsync<Exception>(() => dialog.GetUserInputByFtxIntraTask(MetaXchangeConverter.GetConfirmationMetaXchange("T", "x"), _batchLog));
            Assert.Equal("No user input received!", ex.Message);
        }
    }
}

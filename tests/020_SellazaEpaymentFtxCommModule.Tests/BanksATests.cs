using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Banks.StandIn;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.Service.ProcessLogic;
using Xunit;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    // UBS OFX, PayNet, Avaloq, MBSIP: each job runs a batch from ExecuteBatch against its
    // bank's stand-in (stubs/Banks), second factors answered as the batch's user input.
    public class BanksATests
    {
        /// <summary>
        /// Message id MSG-26 and two transactions of 100.00 and 20.50 CHF; the Mbsip test expects
        /// that id and that count echoed in the pain.002 report, and the UbsOfx test expects 2
        /// unsigned payments.
        /// </summary>
        private const string Pain001 = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03\"><CstmrCdtTrfInitn>"
            + "<GrpHdr><MsgId>MSG-26</MsgId><NbOfTxs>2</NbOfTxs></GrpHdr><PmtInf><CdtTrfTxInf><Amt><InstdAmt Ccy=\"CHF\">100.00</InstdAmt></Amt></CdtTrfTxInf>"
            + "<CdtTrfTxInf><Amt><InstdAmt Ccy=\"CHF\">20.50</InstdAmt></Amt></CdtTrfTxInf></PmtInf></CstmrCdtTrfInitn></Document>";

        /// <summary>
        /// Four fields separated by semicolons per booking; the statements are checked for the
        /// 1250.50 line with reference REF1. The empty-download test replaces this with a single
        /// line whose first field is -400 and expects no data.
        /// </summary>
        private const string Bookings = "-40;5000.00;Opening balance;REF0\n-5;1250.50;Payment Muster AG;REF1\n-3;-300.00;Rent;REF2\n";

        /// <summary>The answer to a question: the field of that name filled in, and OK (or Cancel) pressed.</summary>
        private static MetaXchangeDTO Answer(MetaXchangeDTO question, string property, string value, bool cancel = false)
        {
            // Fields flattens nested groups, so a field of that name is filled wherever it sits on
            // the page; all matches are set, and if none matches, only the button is set.
            foreach (var field in Fields(question.MetaPage.Items).OfType<MetaDataStringDTO>().Where(f => f.PropertyName == property))
            {
                field.Data = value;
            }
            // The question object itself is changed and returned: Buttons.Data holds the pressed
            // button, Cancel when cancel is true and Default otherwise.
            question.Buttons.Data = cancel ? question.Buttons.Cancel : question.Buttons.Default;
            return question;
        }

        private static IEnumerable<MetaDataBaseDTO> Fields(IEnumerable<MetaDataBaseDTO> items)
        {
            // Depth first: each item comes before the contents of its group, recursively, so the
            // groups themselves are yielded as well.
            return items.SelectMany(i => new[] { i }.Concat(i is MetaDataGroupDTO ? Fields(((MetaDataGroupDTO)i).Items) : new MetaDataBaseDTO[0]));
        }

        private static BankBatch UbsOfx()
        {
            var bank = new BankBatch(seed => new UbsOfxBank(seed));
            // Contract 100-200300 signs jointly, which the test below ties to its payments being
            // left unsigned; its one account's bookings file is named after the account number.
            bank.SeedFile("contracts.txt", "100-200300;card-secret-1;joint\n");
            bank.SeedFile("accounts.txt", "100-200300;0230-00123456.01;230;CH9300230230123456010;CHF;Privatkonto;Muster AG\n");
            bank.SeedFile("bookings/0230-00123456.01.csv", Bookings);
            BankBatch.Config("DEMOUBS", "OverwriteParameters", "Y");
            BankBatch.Config("DEMOUBS", "URL", bank.Bank.Url + "/ofx/2_1_1/");
            // The statements start where the last run ended (UbsPhoenix.Ini); each test starts afresh.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UbsPhoenix.Ini"));
            // Deleted both beside the program and in the current directory; File.Delete does
            // nothing when the file is absent.
            File.Delete("UbsPhoenix.Ini");
            return bank;
        }

        // The card reader's response to the challenge shown in the login dialog.
        private static MetaXchangeDTO ReaderAnswer(BankBatch bank, MetaXchangeDTO question, string contract)
        {
            // The challenge is the read-only, unnamed text field of exactly 12 characters; First
            // throws if the dialog has none.
            var challenge = Fields(question.MetaPage.Items).OfType<MetaDataStringDTO>().First(f => f.IsReadOnly && f.PropertyName == null && f.Data != null && f.Data.Length == 12).Data;
            return Answer(question, "Code", ((UbsOfxBank)bank.Bank).ReaderResponse(contract, challenge));
        }

        // UBS OFX: login with the card reader's response, a pain.001 upload (its payments unsigned, as the
        // contract signs jointly), a DTA upload in a single-byte code page (its bytes reach the bank
        // unchanged, and its content is not logged) and an MT940 download; the item's software version
        // is logged.
        [Fact]
        public async Task UbsOfxBatchUploadsPain001AndDownloadsMt940()
        {
            using (var bank = UbsOfx())
            {
                var contract = await BankBatch.NewContract("DEMOUBS", ContractTypeDTO.UbsOfx, AuthModeDTO.HwTokenNotConnected, "100-200300", part => { });
                var pain = await BankBatch.StoreFile(contract, "pain001.xml", Pain001);
                var dtaBytes = BankServer.Latin1.GetBytes(Dta.Replace("ABC12", "Z\u00fcrch"));
                // Stored straight from the bytes, since StoreFile would encode the text as UTF-8.
                var dta = await new FtxIntraService().StartUploadFile(contract.Id, Guid.Empty, "payments.dta", null, "payments.dta", null, "dta", false, dtaBytes, dtaBytes.Length);

                var batch = await BankBatch.Run(contract, q => ReaderAnswer(bank, q, "100-200300"),
                    new BatchLogItemDTO { Type = SessionTypeDTO.OutP001, FileIds = new List<Guid> { pain } },
                    new BatchLogItemDTO { Type = SessionTypeDTO.OutDta, FileIds = new List<Guid> { dta } },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InMt940, Parameter = "<Parameter><ubsofxswversion value=\"2.6.1.0\"/></Parameter>" });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                var items = await BankBatch.Items(batch);
                Assert.Equal(new[] { ItemExecStateDTO.Done, ItemExecStateDTO.Done }, new[] { items[0].State, items[2].State });
                Assert.Contains(" 2 nicht signierte Zahlungen", items[0].DetailInfo);
                Assert.Contains("InterSystem Communication Version 2.6.1.0", await BankBatch.Log(batch));
                Assert.Equal(Pain001, File.ReadAllText(bank.Bank.Received().Single(f => !f.EndsWith(".dta"))));
                Assert.Equal(dtaBytes, File.ReadAllBytes(bank.Bank.Received().Single(f => f.EndsWith(".dta"))));
                Assert.DoesNotContain("<UBS.DTA>", await BankBatch.Log(batch));
                // The item's oldest stored file is the MT940; :61: marks a booking line, and
                // 1250,50 is the Bookings amount written with a decimal comma.
                var statement = await BankBatch.Content(BankBatch.Files(items[2]).First());
                Assert.Contains(":61:", statement);
                Assert.Contains("1250,50", statement);
            }
        }

        // A DTA file with two payments (TA 827) and its total record (TA 890), one segment each.
        private static readonly string Dta = string.Concat(new[] { "827", "827", "890" }.Select((ta, n) =>
            ("01000000" + "700".PadRight(12) + "00000" + DateTime.Today.ToString("yyMMdd") + "700".PadRight(7) + "ABC12" + (n + 1).ToString("00000") + ta + "00").PadRight(128) + "\r\n"));

        private const string Bill = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Invoice><Number>INV-26</Number><Amount>99.00</Amount></Invoice>";

        private static BankBatch PayNet()
        {
            var bank = new BankBatch(seed => new PayNetBank(seed));
            // The inbox folder is named after the user 4711_PM, and SHP-1001 waits in it for the
            // InBill item.
            bank.SeedFile("users.txt", "4711_PM;secret\n");
            bank.SeedFile("inbox/4711_PM/SHP-1001.xml", "<Invoice><Number>SHP-1001</Number></Invoice>");
            BankBatch.Config("PayNet", "UserPasswordUrl", bank.Bank.Url.Substring("https://".Length) + "/paynet/dws");
            return bank;
        }

        // PayNet: a bill delivered (takeShipment), a bill of the inbox downloaded and its receipt confirmed,
        // and the list of the shipments since yesterday.
        [Fact]
        public async Task PayNetBatchDeliversAndDownloadsBills()
        {
            using (var bank = PayNet())
            {
                // Only the password is set on the part; the contract number 4711 matches the user
                // 4711_PM in users.txt.
                var contract = await BankBatch.NewContract("DEMOPAYNET", ContractTypeDTO.Paynet, AuthModeDTO.UseridPassword, "4711", part => ((PayNetContractDTO)part).Password = "secret");
                var bill = await BankBatch.StoreFile(contract, "invoice.xml", Bill);
                bank.SeedFile("inbox/4711_PM/SHP-0900.xml", "<Invoice><Number>SHP-0900</Number></Invoice>");
                // With its write time ten days back, this shipment falls before the list's start,
                // yesterday, so the list must leave it out.
                File.SetLastWriteTime(Path.Combine(bank.Seed, "inbox/4711_PM/SHP-0900.xml"), DateTime.Today.AddDays(-10));

                // The stored password means no question is expected, and q => q would send any
                // question back unchanged; the StartTime is yesterday at midnight in
                // yyyyMMddHHmmss.
                var batch = await BankBatch.Run(contract, q => q,
                    new BatchLogItemDTO { Type = SessionTypeDTO.OutBill, FileIds = new List<Guid> { bill } },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InBill, Parameter = "<Parameter><PayNetData SassionId=\"SHP-1001\"/></Parameter>" },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InShipList, Parameter = "<Parameter><PayNetData StartTime=\"" + DateTime.Today.AddDays(-1).ToString("yyyyMMddHHmmss") + "\"/></Parameter>" });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                var items = await BankBatch.Items(batch);
                Assert.Equal(new[] { ItemExecStateDTO.Done, ItemExecStateDTO.Done, ItemExecStateDTO.Done }, items.Select(i => i.State).ToArray());
                Assert.Equal(Bill, File.ReadAllText(bank.Bank.Received().Single()));
                Assert.Equal("<Invoice><Number>SHP-1001</Number></Invoice>", await BankBatch.Content(BankBatch.Files(items[1]).Single()));
                var list = await BankBatch.Content(BankBatch.Files(items[2]).Single());
                Assert.Contains("SHP-1001", list);
                Assert.DoesNotContain("SHP-0900", list);
            }
        }

        private static BankBatch Avaloq()
        {
            // Downloads go to the default https port (DownloadCommand), so the stand-in serves on 443.
            var bank = new BankBatch(seed => new AvaloqBank(seed), 443);
            // One user with its password, a second factor by SMS, one IBAN and its currency; the
            // IBAN also names the bookings file and appears in the statement's :25: tag.
            bank.SeedFile("users.txt", "avq-user;secret;sms;CH4431999123000889012;CHF\n");
            bank.SeedFile("bookings/CH4431999123000889012.csv", Bookings);
            BankBatch.Config("769", "OverwriteParameters", "Y");
            BankBatch.Config("769", "Fqdn", "localhost");
            return bank;
        }

        // Avaloq: login with the mTAN sent by SMS, a DTA upload and an MT940 download.
        [Fact]
        public async Task AvaloqBatchUploadsDtaAndDownloadsMt940()
        {
            using (var bank = Avaloq())
            {
                var contract = await BankBatch.NewContract("769", ContractTypeDTO.Avaloq, AuthModeDTO.MTan, "avq-user", part => ((AvaloqContractDTO)part).Password = "secret");
                var dta = await BankBatch.StoreFile(contract, "payments.dta", Dta);

                var batch = await BankBatch.Run(contract, q => Answer(q, "txtP2", ((AvaloqBank)bank.Bank).LastTan("avq-user")),
                    new BatchLogItemDTO { Type = SessionTypeDTO.OutDta, FileIds = new List<Guid> { dta } },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                var items = await BankBatch.Items(batch);
                Assert.Equal(new[] { ItemExecStateDTO.Done, ItemExecStateDTO.Done }, items.Select(i => i.State).ToArray());
                // Line endings are normalised on both sides, so only the content of the records is
                // compared.
                Assert.Equal(Dta.Replace("\r\n", "\n"), File.ReadAllText(bank.Bank.Received().Single()).Replace("\r\n", "\n"));
                var statement = await BankBatch.Content(BankBatch.Files(items[1]).Single());
                Assert.Contains(":25:CH4431999123000889012", statement);
                // The 1250.50 booking with reference REF1 from Bookings appears as a credit line
                // of the statement.
                Assert.Contains("C1250,50NTRFREF1", statement);
            }
        }

        private static BankBatch Mbsip()
        {
            var bank = new BankBatch(seed => new MbsipBank(seed));
            // User id, contract number and password, the same three values MbsipContract sets on
            // the contract.
            bank.SeedFile("users.txt", "RZ01;KB1234;pw-26\n");
            return bank;
        }

        private static async Task<ContractDetailDTO> MbsipContract(BankBatch bank, string password)
        {
            return await BankBatch.NewContract("DEMOMBSIP", ContractTypeDTO.Mbsip, AuthModeDTO.UseridPassword, "KB1234", part =>
            {
                part.Contract.Host = "localhost";
                part.Contract.Port = (uint)bank.Bank.Port;
                ((MbsipContractDTO)part).UserID = "RZ01";
                ((MbsipContractDTO)part).Password = password;
            });
        }

        // MBSIP: a pain.001 sent and the bank's pain.002 answer to it fetched.
        [Fact]
        public async Task MbsipBatchSendsPain001AndFetchesItsStatusReport()
        {
            using (var bank = Mbsip())
            {
                var contract = await MbsipContract(bank, "pw-26");
                var pain = await BankBatch.StoreFile(contract, "pain001.xml", Pain001);

                // One OutP001 item: the pain.002 answer is fetched within it and stored among that
                // item's files.
                var batch = await BankBatch.Run(contract, q => q, new BatchLogItemDTO { Type = SessionTypeDTO.OutP001, FileIds = new List<Guid> { pain } });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                Assert.Equal(Pain001, File.ReadAllText(bank.Bank.Received().Single()));
                var report = await BankBatch.Content(BankBatch.Files((await BankBatch.Items(batch)).Single()).Single());
                // The report echoes MSG-26 and the 2 transactions of Pain001 and accepts the
                // group.
                Assert.Contains("<OrgnlMsgId>MSG-26</OrgnlMsgId>", report);
                Assert.Contains("<OrgnlNbOfTxs>2</OrgnlNbOfTxs>", report);
                Assert.Contains("<GrpSts>ACCP</GrpSts>", report);
            }
        }

        /// <summary>
        /// The whole log is the assertion's message, so a miss prints it.
        /// </summary>
        private static async Task Logged(BatchLogDTO batch, string text)
        {
            var log = await BankBatch.Log(batch);
            Assert.True(log.Contains(text), log);
        }

        /// <summary>
        /// Single fails unless the batch has exactly one item.
        /// </summary>
        private static async Task<BatchLogItemDTO> OnlyItem(BatchLogDTO batch)
        {
            return (await BankBatch.Items(batch)).Single();
        }

        // A wrong password (or card reader response) is refused with the protocol's own error: UBS's
        // errorcode and Avaloq's PASSWORD_WRONG fail the login and the batch (Avaloq's item fails
        // with the bank's text), PayNet's fault 2150 (after its retries) reaches the bill's and the
        // shipment list's items (no list is saved), and MBSIP's -ERR fails the login and the batch:
        // its job sends nothing.
        [Fact]
        public async Task WrongPasswordsAreRefusedWithTheProtocolsError()
        {
            using (var bank = UbsOfx())
            {
                var contract = await BankBatch.NewContract("DEMOUBS", ContractTypeDTO.UbsOfx, AuthModeDTO.HwTokenNotConnected, "100-200300", part => { });
                var batch = await BankBatch.Run(contract, q => Answer(q, "Code", "00000000"), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                await Logged(batch, "ErrorCode = \"1002\" ErrorMessage = \"Die Antwort des Lesegeraets ist falsch.\"");
            }
            using (var bank = Avaloq())
            {
                var contract = await BankBatch.NewContract("769", ContractTypeDTO.Avaloq, AuthModeDTO.MTan, "avq-user", part => ((AvaloqContractDTO)part).Password = "wrong");
                var batch = await BankBatch.Run(contract, q => q, new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                var item = await OnlyItem(batch);
                Assert.Equal(ItemExecStateDTO.Failed, item.State);
                Assert.Contains("Password errata.", item.DetailInfo);
            }
            using (var bank = PayNet())
            {
                var contract = await BankBatch.NewContract("DEMOPAYNET", ContractTypeDTO.Paynet, AuthModeDTO.UseridPassword, "4711", part => ((PayNetContractDTO)part).Password = "wrong");
                var bill = await BankBatch.StoreFile(contract, "invoice.xml", Bill);
                var batch = await BankBatch.Run(contract, q => q, new BatchLogItemDTO { Type = SessionTypeDTO.OutBill, FileIds = new List<Guid> { bill } },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InShipList });
                var items = await BankBatch.Items(batch);
                // The refused login is only a warning on both items, and the message names the
                // user 4711_PM.
                Assert.All(items, i => Assert.Equal(ItemExecStateDTO.DoneWithWarning, i.State));
                Assert.All(items, i => Assert.Contains("Authentication failed: wrong password for 4711_PM.", i.DetailInfo));
                Assert.Empty(BankBatch.Files(items[1]));
                Assert.Empty(bank.Bank.Received());
            }
            using (var bank = Mbsip())
            {
                var contract = await MbsipContract(bank, "wrong");
                var pain = await BankBatch.StoreFile(contract, "pain001.xml", Pain001);
                var batch = await BankBatch.Run(contract, q => q, new BatchLogItemDTO { Type = SessionTypeDTO.OutP001, FileIds = new List<Guid> { pain } });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Equal(ItemExecStateDTO.Failed, (await OnlyItem(batch)).State);
                await Logged(batch, "-ERR 0301 Wrong password for KB1234");
                Assert.Empty(bank.Bank.Received());
            }
        }

        // The user's input during the batch: a PayNet contract without a stored password asks for it
        // and completes, or fails the bill's delivery when the dialog is cancelled; a cancelled card
        // reader dialog ends the UBS login as cancelled by the user.
        [Fact]
        public async Task UserInputGivesThePasswordOrCancelsTheLogin()
        {
            using (var bank = PayNet())
            {
                // No password on the part, so the job asks for it as user input and pwdP2 is the
                // field answered.
                var contract = await BankBatch.NewContract("DEMOPAYNET", ContractTypeDTO.Paynet, AuthModeDTO.UseridPassword, "4711", part => { });
                var bill = await BankBatch.StoreFile(contract, "invoice.xml", Bill);
                var batch = await BankBatch.Run(contract, q => Answer(q, "pwdP2", "secret"), new BatchLogItemDTO { Type = SessionTypeDTO.OutBill, FileIds = new List<Guid> { bill } });
                Assert.Equal(ItemExecStateDTO.Done, (await OnlyItem(batch)).State);
                Assert.Equal(Bill, File.ReadAllText(bank.Bank.Received().Single()));

                batch = await BankBatch.Run(contract, q => Answer(q, "pwdP2", null, true), new BatchLogItemDTO { Type = SessionTypeDTO.OutBill, FileIds = new List<Guid> { bill } });
                Assert.Equal(ItemExecStateDTO.Failed, (await OnlyItem(batch)).State);
                Assert.Single(bank.Bank.Received());
            }
            using (var bank = UbsOfx())
            {
                var contract = await BankBatch.NewContract("DEMOUBS", ContractTypeDTO.UbsOfx, AuthModeDTO.HwTokenNotConnected, "100-200300", part => { });
                // Cancel pressed on the card reader dialog, with no code filled in.
                var batch = await BankBatch.Run(contract, q => Answer(q, "Code", null, true), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                await Logged(batch, "Session cancelled by the user.");
            }
        }

        // Downloads with nothing to give: no bookings in the time asked is "No data" for UBS (an item
        // without data) and Avaloq (a failed item), an unknown PayNet shipment is "No data found".
        [Fact]
        public async Task EmptyDownloadsAreReportedAsTheJobsReportThem()
        {
            using (var bank = UbsOfx())
            {
                // This single booking replaces the Bookings lines; with its -400 first field, the
                // UbsOfx job ends with DoneNoData, while the Avaloq job below fails its item and
                // stores no file.
                bank.SeedFile("bookings/0230-00123456.01.csv", "-400;10.00;Long ago;OLD\n");
                var contract = await BankBatch.NewContract("DEMOUBS", ContractTypeDTO.UbsOfx, AuthModeDTO.HwTokenNotConnected, "100-200300", part => { });
                var batch = await BankBatch.Run(contract, q => ReaderAnswer(bank, q, "100-200300"), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                var item = await OnlyItem(batch);
                Assert.Equal(ItemExecStateDTO.DoneNoData, item.State);
                Assert.Contains("No data.", item.DetailInfo);
            }
            using (var bank = Avaloq())
            {
                bank.SeedFile("bookings/CH4431999123000889012.csv", "-400;10.00;Long ago;OLD\n");
                var contract = await BankBatch.NewContract("769", ContractTypeDTO.Avaloq, AuthModeDTO.MTan, "avq-user", part => ((AvaloqContractDTO)part).Password = "secret");
                var batch = await BankBatch.Run(contract, q => Answer(q, "txtP2", ((AvaloqBank)bank.Bank).LastTan("avq-user")), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                var item = await OnlyItem(batch);
                Assert.Equal(ItemExecStateDTO.Failed, item.State);
                Assert.Contains("No data", item.DetailInfo);
                Assert.Empty(BankBatch.Files(item));
            }
            using (var bank = PayNet())
            {
                var contract = await BankBatch.NewContract("DEMOPAYNET", ContractTypeDTO.Paynet, AuthModeDTO.UseridPassword, "4711", part => ((PayNetContractDTO)part).Password = "secret");
                // SHP-9999 is in no inbox, and the item's message names the id that was asked for.
                var batch = await BankBatch.Run(contract, q => q, new BatchLogItemDTO { Type = SessionTypeDTO.InBill, Parameter = "<Parameter><PayNetData SassionId=\"SHP-9999\"/></Parameter>" });
                Assert.Contains("No data found for shipment ID SHP-9999", (await OnlyItem(batch)).DetailInfo);
            }
        }
    }
}

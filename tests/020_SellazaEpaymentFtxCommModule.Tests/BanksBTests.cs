using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Banks.StandIn;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.Service.ProcessLogic;
using Xunit;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    // CyberIbis, Sobaco, EFinance, Alsaria: each job runs a batch from ExecuteBatch
    // against its bank's stand-in (stubs/Banks, seeded from stubs/Banks/data), the login's questions
    // answered as the batch's user input.
    public class BanksBTests
    {
        private static string Example(string file)
        {
            return Path.Combine(BankBatch.Repository, "examples", "FtxHost", file);
        }

        /// <summary>The bank's stand-in with its seeds of stubs/Banks/data, and the bank's section of isclnt.config.txt pointing the job at it.</summary>
        private static BankBatch Start(string name, Func<string, BankServer> create, string bankId, string path = "")
        {
            var bank = BankBatch.WithData(name, create);
            BankBatch.Config(bankId, "OverwriteParameters", "Y");
            BankBatch.Config(bankId, "URL", "localhost:" + bank.Bank.Port + path);
            if (name == "CyberIbis")
            {
                BankBatch.Config(bankId, "CyberIbisId", "123");
            }
            return bank;
        }

        private static Task<ContractDetailDTO> Contract(string bankId, ContractTypeDTO type, AuthModeDTO mode, string number, string password = null)
        {
            return BankBatch.NewContract(bankId, type, mode, number, p =>
            {
                if (password != null)
                {
                    ((AlsariaContractDTO)p).Password = password;
                }
            });
        }

        private static async Task<Guid> Upload(ContractDetailDTO contract, string path, string format)
        {
            var content = File.ReadAllBytes(path);
            return await new FtxCommService().StartUploadFile(contract.Id, Guid.Empty, Path.GetFileName(path), path, null, null, format, false, content, content.Length);
        }

        /// <summary>A copy of an example file in the stand-in's folder with one text replaced, in a single-byte code page (ISO-8859-1).</summary>
        private static string Accented(BankBatch bank, string file, string from, string to)
        {
            var path = Path.Combine(bank.Seed, file);
            File.WriteAllText(path, File.ReadAllText(Example(file)).Replace(from, to).Replace("UTF-8", "ISO-8859-1"), BankServer.Latin1);
            return path;
        }

        private static BatchLogItemDTO Item(SessionTypeDTO type, params Guid[] files)
        {
            return new BatchLogItemDTO { Id = Guid.NewGuid(), Type = type, FileIds = files.ToList() };
        }

        /// <summary>
        /// Answers a question field by field (field name, the page's text) and presses OK, or Cancel
        /// when a field's answer is null; each question's text is kept in asked.
        /// </summary>
        private static Func<MetaXchangeDTO, MetaXchangeDTO> Answer(List<string> asked, Func<string, string, string> answer)
        {
            return question =>
            {
                var text = string.Join(" ", question.MetaPage.Items.Select(i => i.Label));
                asked.Add(text);
                var ok = true;
                foreach (var field in question.MetaPage.Items)
                {
                    var value = field is MetaDataPasswordDTO || field is MetaDataStringDTO ? answer(field.PropertyName, text) : string.Empty;
                    ok &= value != null;
                    if (field is MetaDataPasswordDTO) ((MetaDataPasswordDTO)field).Data = value;
                    if (field is MetaDataStringDTO) ((MetaDataStringDTO)field).Data = value;
                }
                question.Buttons.Data = ok ? question.Buttons.Default : question.Buttons.Cancel;
                return question;
            };
        }

        /// <summary>The content of the first file of that format attached to the item.</summary>
        private static async Task<string> Attached(BatchLogItemDTO item, string format)
        {
            var file = (await new FtxCommService().GetAttachedFiles(item.Id)).List.First(f => f.Format == format);
            return await BankBatch.Content(file.Id);
        }

        private static string ListCode(BankBatch bank, string text)
        {
            return ((CyberIbisBank)bank.Bank).ListCode("123", "700100", int.Parse(Regex.Match(text, "Position '(\\d+)'").Groups[1].Value));
        }

        // CyberIbis: contract and password, then the code of the printed list at the position the bank
        // names; the DTA file, with a letter of the DOS code page, reaches the bank byte for byte,
        // the bank's answer comes back to the upload item, and the statements of the bookings to
        // the download item.
        [Fact]
        public async Task CyberIbisBatchUploadsAndDownloads()
        {
            using (var bank = Start("CyberIbis", seed => new CyberIbisBank(seed), "6964", "/cyberibis/"))
            {
                var contract = await Contract("6964", ContractTypeDTO.CyberIbis, AuthModeDTO.Matrix, "700100");
                var dta = Accented(bank, "payments.dta", "Zuerich", "Z\u0081rich ");
                var asked = new List<string>();
                var batch = await BankBatch.Run(contract, Answer(asked, (field, text) => field == "pwdP2" ? "Zuzwil-17" : ListCode(bank, text)),
                    Item(SessionTypeDTO.OutDta, await Upload(contract, dta, "DTA")), Item(SessionTypeDTO.InMt940));
                var items = await BankBatch.Items(batch);

                Assert.Equal(ExecStateDTO.Done, batch.State);
                Assert.All(items, i => Assert.Equal(ItemExecStateDTO.Done, i.State));
                Assert.Equal(2, asked.Count);
                Assert.Equal(File.ReadAllBytes(dta), File.ReadAllBytes(bank.Bank.Received().Single()));
                Assert.Contains(": 1 Auftr", await Attached(items[0], "AUTO.PTK.SELLAZA"));
                Assert.Contains(":86:Kartenbezug Migros", await Attached(items[1], "940"));
            }
        }

        // Sobaco: with no credentials stored, the password (with form separators) is asked (the contract
        // number is the user name), the user's second contract chosen and the mTAN asked; the batch
        // runs on to its end. The DTA file, with a letter of the DOS code page, reaches the bank
        // byte for byte.
        // The statements and ESR files go into the account list file that the caller attached to the
        // item; an account without ESR files is passed over.
        [Fact]
        public async Task SobacoBatchUploadsAndDownloads()
        {
            // The statements start after the last day fetched (Sobaco.Ini); each test starts afresh.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sobaco.Ini"));
            using (var bank = Start("Sobaco", seed =>
                {
                    File.AppendAllText(Path.Combine(seed, "users.txt"), "8001002;Gen&ve=1+;8001001,8001002\n");
                    return new SobacoBank(seed);
                }, "8252"))
            {
                var contract = await Contract("8252", ContractTypeDTO.Sobaco, AuthModeDTO.MTan, "8001002");
                var dta = Accented(bank, "payments.dta", "Zuerich", "Z\u0081rich ");
                var download = Item(SessionTypeDTO.InMt940);
                var esr = Item(SessionTypeDTO.InEsr);
                foreach (var item in new[] { download, esr })
                {
                    var list = (item == esr ? "CH0000000000000000001\r\n" : string.Empty) + "CH4408252000056781234\r\n";
                    var accounts = await new FtxCommService().StartUploadFile(contract.Id, Guid.Empty, "accounts.txt", "accounts.txt", null, null, "SBO.ACC.LIST", false,
                        Encoding.ASCII.GetBytes(list), list.Length);
                    await new FtxCommService().AttachFile(item.Id, accounts, "SBO.ACC.LIST");
                }
                var asked = new List<string>();
                var batch = await BankBatch.Run(contract, Answer(asked, (field, text) => field == "pwdP2" ? "Gen&ve=1+" : bank.Bank.LastCode),
                    Item(SessionTypeDTO.OutDta, await Upload(contract, dta, "DTA")), download, esr);
                var items = await BankBatch.Items(batch);

                Assert.Equal(ExecStateDTO.Done, batch.State);
                Assert.All(items, i => Assert.Equal(ItemExecStateDTO.Done, i.State));
                Assert.Equal(2, asked.Count);
                Assert.Equal(File.ReadAllBytes(dta), File.ReadAllBytes(bank.Bank.Received().Single()));
                Assert.Contains("(Vertrag 8001002): 1 Auftr", await Attached(items[0], "AUTO.PTK.SBO"));
                Assert.Contains(":86:Zahlung Kunde 1044", await Attached(items[1], "SBO.ACC.LIST"));
                Assert.Contains("999010012345999999999999999999999999999000000017290", await Attached(items[2], "SBO.ACC.LIST"));
            }
        }

        // EFinance: password and user id, then the card reader's answer to the bank's challenge; the
        // pain.001 file in ISO-8859-1, with an umlaut, reaches the bank byte for byte and the
        // statement of each account the download item.
        [Fact]
        public async Task EFinanceBatchUploadsAndDownloads()
        {
            using (var bank = Start("EFinance", seed => new EFinanceBank(seed), "9000"))
            {
                bank.SeedFile("bookings/CH9300762011623852957.csv", "-2;75.00;Einzahlung Kunde 13;\n");
                var contract = await Contract("9000", ContractTypeDTO.EFinance, AuthModeDTO.HwTokenNotConnected, "100200300");
                var pain = Accented(bank, "pain001.xml", "Stromwerk AG", "Stromwerk Zürich AG");
                var asked = new List<string>();
                var batch = await BankBatch.Run(contract, Answer(asked, (field, text) => field == "pwd" ? "Bern-2026" : field == "txtB2" ? "demo-ef" : ((EFinanceBank)bank.Bank).LastReaderAnswer),
                    Item(SessionTypeDTO.OutP001, await Upload(contract, pain, "P001")), Item(SessionTypeDTO.InMt940));
                var items = await BankBatch.Items(batch);

                Assert.Equal(ExecStateDTO.Done, batch.State);
                Assert.All(items, i => Assert.Equal(ItemExecStateDTO.Done, i.State));
                Assert.Contains("Eingabe für Lesegerät", asked[1]);
                Assert.Equal(File.ReadAllBytes(pain), File.ReadAllBytes(bank.Bank.Received().Single()));
                var statements = await Task.WhenAll((await new FtxCommService().GetAttachedFiles(items[1].Id)).List.Where(f => f.Format == "940").Select(f => BankBatch.Content(f.Id)));
                Assert.Single(statements, s => s.Contains(":86:Einzahlung Kunde 12"));
                Assert.Single(statements, s => s.Contains(":86:Einzahlung Kunde 13"));
            }
        }

        // Alsaria: the password (with form separators) is stored, the next code of the strike-off list
        // asked; the DTA file reaches the bank, a letter of the DOS code page turned into its plain
        // letter, the job turns the bank's account report of an overdrawn account into MT940 (a
        // debit balance without a minus) and fetches the ESR records under a new alias.
        [Fact]
        public async Task AlsariaBatchUploadsAndDownloads()
        {
            using (var bank = Start("Alsaria", seed =>
                {
                    File.AppendAllText(Path.Combine(seed, "contracts.txt"), "55503;Lu&ga=no+5;731904 118462\n");
                    File.AppendAllText(Path.Combine(seed, "bookings", "CH2208307000012345001.csv"), "-2;-30000.00;Leasing;\n");
                    return new AlsariaBank(seed);
                }, "8307"))
            {
                var contract = await Contract("8307", ContractTypeDTO.Alsaria, AuthModeDTO.Matrix, "55503", "Lu&ga=no+5");
                var asked = new List<string>();
                var batch = await BankBatch.Run(contract, Answer(asked, (field, text) => ((AlsariaBank)bank.Bank).NextListCode("55503")),
                    Item(SessionTypeDTO.OutDta, await Upload(contract, Accented(bank, "payments.dta", "Zuerich", "Z\u0081rich "), "DTA")), Item(SessionTypeDTO.InMt940), Item(SessionTypeDTO.InEsr));
                var items = await BankBatch.Items(batch);

                Assert.Equal(ExecStateDTO.Done, batch.State);
                Assert.All(items, i => Assert.Equal(ItemExecStateDTO.Done, i.State));
                Assert.Single(asked);
                Assert.StartsWith("0020100123450210", await BankBatch.Content(BankBatch.Files(items[2]).Single()));
                // The job sends the file's records of 128 characters back to back.
                Assert.Equal(string.Concat(File.ReadAllLines(Example("payments.dta"))).Replace("Zuerich", "Zurich "), File.ReadAllText(bank.Bank.Received().Single()));
                Assert.Contains("angenommen: 1 Auftr", await Attached(items[0], "AUTO.PTK.SELLAZA"));
                Assert.Contains(":86:Kartenbezug Tankstelle", await Attached(items[1], "940"));
                Assert.Matches(":62F:D\\d{6}CHF\\d", await Attached(items[1], "940"));
            }
        }

        // A wrong password: CyberIbis asks again with the bank's answer until the user cancels,
        // Sobaco ends at once, EFinance asks again with the bank's answer and gives up after five
        // attempts; a cancel (CyberIbis, EFinance) ends the batch without an exception.
        [Fact]
        public async Task WrongPasswordEndsTheBatch()
        {
            using (Start("CyberIbis", seed => new CyberIbisBank(seed), "6964", "/cyberibis/"))
            {
                var asked = new List<string>();
                var batch = await BankBatch.Run(await Contract("6964", ContractTypeDTO.CyberIbis, AuthModeDTO.Matrix, "700100"),
                    Answer(asked, (field, text) => text.Contains("Fehlerhafte Autorisierung") ? null : "falsch"), Item(SessionTypeDTO.InMt940));
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Equal(2, asked.Count);
                var log = await BankBatch.Log(batch);
                Assert.Contains("Session cancelled by the user.", log);
                Assert.DoesNotContain("Exception", log);
            }
            using (Start("Sobaco", seed => new SobacoBank(seed), "8252"))
            {
                var batch = await BankBatch.Run(await Contract("8252", ContractTypeDTO.Sobaco, AuthModeDTO.MTan, "8001002"),
                    Answer(new List<string>(), (field, text) => "falsch"), Item(SessionTypeDTO.OutDta));
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Contains("Benutzername oder Passwort ungültig.", await BankBatch.Log(batch));
            }
            using (Start("EFinance", seed => new EFinanceBank(seed), "9000"))
            {
                var asked = new List<string>();
                var batch = await BankBatch.Run(await Contract("9000", ContractTypeDTO.EFinance, AuthModeDTO.HwTokenNotConnected, "100200300"),
                    Answer(asked, (field, text) => "falsch"), Item(SessionTypeDTO.InMt940));
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Equal(5, asked.Count);
                Assert.Contains("Rückmeldung der Bank: 'Teilnehmernummer, Benutzer-ID oder Passwort falsch.'", asked[1]);
                Assert.Contains("Teilnehmernummer, Benutzer-ID oder Passwort falsch.", await BankBatch.Log(batch));

                batch = await BankBatch.Run(await Contract("9000", ContractTypeDTO.EFinance, AuthModeDTO.HwTokenNotConnected, "100200300"),
                    Answer(new List<string>(), (field, text) => null), Item(SessionTypeDTO.InMt940));
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.DoesNotContain("Exception", await BankBatch.Log(batch));
            }
        }

        // A wrong second step (list code, mTAN, reader answer) ends the login with the bank's answer;
        // Alsaria asks three times. Alsaria's smart card is a device that isn't there.
        [Fact]
        public async Task WrongCodeEndsTheBatch()
        {
            using (Start("CyberIbis", seed => new CyberIbisBank(seed), "6964", "/cyberibis/"))
            {
                var batch = await BankBatch.Run(await Contract("6964", ContractTypeDTO.CyberIbis, AuthModeDTO.Matrix, "700100"),
                    Answer(new List<string>(), (field, text) => field == "pwdP2" ? "Zuzwil-17" : "000000"), Item(SessionTypeDTO.InMt940));
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Contains("Code falsch.", await BankBatch.Log(batch));
            }
            using (Start("Sobaco", seed => new SobacoBank(seed), "8252"))
            {
                var batch = await BankBatch.Run(await Contract("8252", ContractTypeDTO.Sobaco, AuthModeDTO.MTan, "8001002"),
                    Answer(new List<string>(), (field, text) => field == "pwdP2" ? "Geneve-1" : "000000"), Item(SessionTypeDTO.OutDta));
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Contains("Der Code ist ungültig.", await BankBatch.Log(batch));
            }
            using (Start("EFinance", seed => new EFinanceBank(seed), "9000"))
            {
                var batch = await BankBatch.Run(await Contract("9000", ContractTypeDTO.EFinance, AuthModeDTO.HwTokenNotConnected, "100200300"),
                    Answer(new List<string>(), (field, text) => field == "pwd" ? "Bern-2026" : field == "txtB2" ? "demo-ef" : "00000000"), Item(SessionTypeDTO.InMt940));
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Contains("Der Code des Lesegeräts ist falsch.", await BankBatch.Log(batch));
            }
            using (Start("Alsaria", seed => new AlsariaBank(seed), "8307"))
            {
                var asked = new List<string>();
                var batch = await BankBatch.Run(await Contract("8307", ContractTypeDTO.Alsaria, AuthModeDTO.Matrix, "55501", "Lugano-5"),
                    Answer(asked, (field, text) => "000000"), Item(SessionTypeDTO.InMt940));
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Equal(3, asked.Count);
                Assert.Contains("Der Code der Streichliste ist falsch.", await BankBatch.Log(batch));

                asked.Clear();
                batch = await BankBatch.Run(await Contract("8307", ContractTypeDTO.Alsaria, AuthModeDTO.HwTokenConnected, "55502"),
                    Answer(asked, (field, text) => "000000"), Item(SessionTypeDTO.InMt940));
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Empty(asked);
                Assert.Contains("No smart card found.", await BankBatch.Log(batch));
            }
        }

        // A file list the bank refuses (its session has expired after the login) fails the EFinance
        // download item with the bank's answer.
        [Fact]
        public async Task RefusedFileListFailsTheDownload()
        {
            using (var bank = Start("EFinance", seed => new EFinanceBank(seed), "9000"))
            {
                var efinance = (EFinanceBank)bank.Bank;
                var contract = await Contract("9000", ContractTypeDTO.EFinance, AuthModeDTO.HwTokenNotConnected, "100200300");
                var batch = await BankBatch.Run(contract, Answer(new List<string>(), (field, text) =>
                {
                    if (field == "pwd") return "Bern-2026";
                    if (field == "txtB2") return "demo-ef";
                    efinance.SessionTimeout = TimeSpan.Zero;
                    return efinance.LastReaderAnswer;
                }), Item(SessionTypeDTO.InMt940));
                var item = (await BankBatch.Items(batch)).Single();
                Assert.Equal(ItemExecStateDTO.Failed, item.State);
                Assert.Contains("Die Sitzung ist ungültig oder abgelaufen.", item.DetailInfo);
            }
        }

        // A payment file the bank refuses (a DTA file without its total record, a pain.001 whose
        // count is wrong): the bank keeps it, the item reports the bank's answer, with a warning
        // (CyberIbis, Alsaria) or failed (Sobaco, EFinance).
        [Fact]
        public async Task RefusedFileIsReported()
        {
            var dta = Path.Combine(Path.GetTempPath(), "refused-" + Guid.NewGuid().ToString("N") + ".dta");
            File.WriteAllLines(dta, File.ReadAllLines(Example("payments.dta")).Take(4));
            var pain = Path.Combine(Path.GetTempPath(), "refused-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(pain, File.ReadAllText(Example("pain001.xml")).Replace("<NbOfTxs>2<", "<NbOfTxs>3<"));

            using (var bank = Start("CyberIbis", seed => new CyberIbisBank(seed), "6964", "/cyberibis/"))
            {
                var contract = await Contract("6964", ContractTypeDTO.CyberIbis, AuthModeDTO.Matrix, "700100");
                var batch = await BankBatch.Run(contract, Answer(new List<string>(), (field, text) => field == "pwdP2" ? "Zuzwil-17" : ListCode(bank, text)),
                    Item(SessionTypeDTO.OutDta, await Upload(contract, dta, "DTA")));
                var item = (await BankBatch.Items(batch)).Single();
                Assert.Equal(ItemExecStateDTO.DoneWithWarning, item.State);
                Assert.Contains("<P0><![CDATA[999]]></P0><P1><![CDATA[Alle Aufträge abgewiesen]]>", item.DetailInfo);
                Assert.Single(bank.Bank.Received());
            }
            using (var bank = Start("Sobaco", seed => new SobacoBank(seed), "8252"))
            {
                var contract = await Contract("8252", ContractTypeDTO.Sobaco, AuthModeDTO.MTan, "8001002");
                var batch = await BankBatch.Run(contract, Answer(new List<string>(), (field, text) => field == "pwdP2" ? "Geneve-1" : bank.Bank.LastCode),
                    Item(SessionTypeDTO.OutDta, await Upload(contract, dta, "DTA")));
                var item = (await BankBatch.Items(batch)).Single();
                Assert.Equal(ItemExecStateDTO.Failed, item.State);
                Assert.Contains("Datei abgewiesen: Totalrecord (890) fehlt.", item.DetailInfo);
                Assert.Single(bank.Bank.Received());
            }
            using (var bank = Start("EFinance", seed => new EFinanceBank(seed), "9000"))
            {
                var contract = await Contract("9000", ContractTypeDTO.EFinance, AuthModeDTO.HwTokenNotConnected, "100200300");
                var batch = await BankBatch.Run(contract, Answer(new List<string>(), (field, text) => field == "pwd" ? "Bern-2026" : field == "txtB2" ? "demo-ef" : ((EFinanceBank)bank.Bank).LastReaderAnswer),
                    Item(SessionTypeDTO.OutP001, await Upload(contract, pain, "P001")));
                var item = (await BankBatch.Items(batch)).Single();
                Assert.Equal(ItemExecStateDTO.Failed, item.State);
                Assert.Contains("Datei abgewiesen: NbOfTxs 3 statt 2", item.DetailInfo);
                Assert.Single(bank.Bank.Received());
            }
            using (var bank = Start("Alsaria", seed => new AlsariaBank(seed), "8307"))
            {
                var contract = await Contract("8307", ContractTypeDTO.Alsaria, AuthModeDTO.Matrix, "55501", "Lugano-5");
                var batch = await BankBatch.Run(contract, Answer(new List<string>(), (field, text) => ((AlsariaBank)bank.Bank).NextListCode("55501")),
                    Item(SessionTypeDTO.OutDta, await Upload(contract, dta, "DTA")));
                var item = (await BankBatch.Items(batch)).Single();
                Assert.Equal(ItemExecStateDTO.DoneWithWarning, item.State);
                Assert.Contains("abgewiesen: Totalrecord (890) fehlt.", item.DetailInfo);
                Assert.Single(bank.Bank.Received());
            }
            File.Delete(dta);
            File.Delete(pain);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Banks.StandIn;
using Sellaza.Epayment.Common.Database;
using Sellaza.Epayment.Ftx.Data;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
using Sellaza.Epayment.Ftx.Service.ProcessLogic;
using Xunit;
using ZalviRia;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    // B6, B8, B11, B12: CyberIbis, Sobaco, EFinance and Alsaria batches as the FTX service runs them.
    // ExecuteBatch on FtxCommService starts the Worker for a sample contract of examples/FtxHost; the
    // job talks to its bank's stand-in (stubs/Banks, seeded from stubs/Banks/data, its host in
    // isclnt.config.txt) and asks its user through the batch's user input, which the test answers as
    // the user's client does (GetUserInput, SaveUserInput).
    public class BanksBTests
    {
        private static readonly Guid CyberIbis = Guid.Parse("c1be1b15-0000-4000-8000-000000000b06");
        private static readonly Guid Sobaco = Guid.Parse("50bac000-0000-4000-8000-000000000b08");
        private static readonly Guid EFinance = Guid.Parse("ef000000-0000-4000-8000-000000000b11");
        private static readonly Guid Alsaria = Guid.Parse("a15a0000-0000-4000-8000-000000000b12");
        private static readonly Guid AlsariaSmartCard = Guid.Parse("a15a0000-0000-4000-8000-000000000b13");
        private static readonly string Repository = FindRepository();

        static BanksBTests()
        {
            using (var ctx = new FtxDbContext("Data Source=ftx020-tests.db", new UserInfoContent(), null))
            {
                ctx.Execute(File.ReadAllText("sample-partners.sql"));
            }
        }

        private static string FindRepository()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Program.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }

        private class Batch
        {
            public BatchLogDTO Log;
            public List<BatchLogItemDTO> Items;
            public readonly List<string> Questions = new List<string>();
            public string LogText;
        }

        /// <summary>Starts the bank's stand-in, has the client trust it and points the bank's section of isclnt.config.txt at it.</summary>
        private static T Start<T>(T bank, string bankId, string path) where T : BankServer
        {
            bank.WorkFolder = Path.Combine(Path.GetTempPath(), "banks-b-" + Guid.NewGuid().ToString("N"));
            bank.CertificateFolder = Path.Combine(Path.GetTempPath(), "banks-standin-cert");
            bank.Start();
            Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user " + bank.CertificateFile) { UseShellExecute = false }).WaitForExit();
            var config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "isclnt.config.txt");
            new XConfigManager().WriteProfileValue(bankId, "OverwriteParameters", "Y", config);
            new XConfigManager().WriteProfileValue(bankId, "URL", "localhost:" + bank.Port + path, config);
            new XConfigManager().WriteProfileValue(bankId, "CyberIbisId", "123", config);
            return bank;
        }

        private static string Seed(string bank)
        {
            return Path.Combine(Repository, "stubs", "Banks", "data", bank);
        }

        private static async Task<Guid> Upload(Guid contractId, string file, string format)
        {
            var path = Path.Combine(Repository, "examples", "FtxHost", file);
            var content = File.ReadAllBytes(path);
            return await new FtxCommService().StartUploadFile(contractId, Guid.Empty, Path.GetFileName(file), path, null, null, format, false, content, content.Length);
        }

        private static BatchLogItemDTO Item(SessionTypeDTO type, params Guid[] files)
        {
            return new BatchLogItemDTO { Id = Guid.NewGuid(), Type = type, FileIds = files.ToList() };
        }

        /// <summary>
        /// Runs the contract's batch: answers each question field by field (field name, the page's
        /// text; null presses Cancel) until the Worker has ended.
        /// </summary>
        private static async Task<Batch> Run(Guid contractId, List<BatchLogItemDTO> items, Func<string, string, string> answer)
        {
            var comm = new FtxCommService();
            var id = await comm.ExecuteBatch(contractId, null, false, items);
            var worker = FtxCommImpl.Workers[id];
            var batch = new Batch();
            while (!worker.IsCompleted)
            {
                var question = await comm.GetUserInput(id);
                if (question == null)
                {
                    await Task.WhenAny(worker, Task.Delay(100));
                    continue;
                }
                var text = string.Join(" ", question.MetaPage.Items.Select(i => i.Label));
                batch.Questions.Add(text);
                var ok = true;
                foreach (var field in question.MetaPage.Items)
                {
                    var value = field is MetaDataPasswordDTO || field is MetaDataStringDTO ? answer(field.PropertyName, text) : string.Empty;
                    ok &= value != null;
                    if (field is MetaDataPasswordDTO) ((MetaDataPasswordDTO)field).Data = value;
                    if (field is MetaDataStringDTO) ((MetaDataStringDTO)field).Data = value;
                }
                question.Buttons.Data = ok ? question.Buttons.Default : question.Buttons.Cancel;
                await comm.SaveUserInput(id, question);
            }
            await worker;
            batch.Log = await comm.GetBatchLogById(id);
            batch.Items = (await comm.GetBatchLogItemListByBatchLog(id)).List.OrderBy(i => i.Sequence).ToList();
            batch.LogText = File.ReadAllText(await new FtxIntraService().GetFilePath(batch.Log.LogId));
            return batch;
        }

        /// <summary>The content of the first file of that format attached to the item.</summary>
        private static async Task<string> Attached(BatchLogItemDTO item, string format)
        {
            var file = (await new FtxCommService().GetAttachedFiles(item.Id)).List.First(f => f.Format == format);
            return File.ReadAllText(await new FtxIntraService().GetFilePath(file.Id));
        }

        // B6: contract and password, then the code of the printed list at the position the bank
        // names; the DTA file reaches the bank, whose answer comes back to the upload item, and the
        // statements of the bookings to the download item.
        [Fact]
        public async Task B6_CyberIbisBatchUploadsAndDownloads()
        {
            using (var bank = Start(new CyberIbisBank(Seed("CyberIbis")), "6964", "/cyberibis/"))
            {
                var dta = await Upload(CyberIbis, "payments.dta", "DTA");
                var batch = await Run(CyberIbis, new List<BatchLogItemDTO> { Item(SessionTypeDTO.OutDta, dta), Item(SessionTypeDTO.InMt940) },
                    (field, text) => field == "pwdP2" ? "Zuzwil-17" : bank.ListCode("123", "700100", int.Parse(Regex.Match(text, "Position '(\\d+)'").Groups[1].Value)));

                Assert.Equal(ExecStateDTO.Done, batch.Log.State);
                Assert.All(batch.Items, i => Assert.Equal(ItemExecStateDTO.Done, i.State));
                Assert.Equal(File.ReadAllBytes(Path.Combine(Repository, "examples", "FtxHost", "payments.dta")), File.ReadAllBytes(bank.Received().Single()));
                Assert.Contains(": 1 Auftr", await Attached(batch.Items[0], "AUTO.PTK.SELLAZA"));
                Assert.Contains(":86:Kartenbezug Migros", await Attached(batch.Items[1], "940"));
            }
        }

        // B8: with no credentials stored, the password is asked (the contract number is the user
        // name), the user's second contract chosen and the mTAN asked; the batch runs on to its end.
        // The statements go into the account list file that the caller attached to the item.
        [Fact]
        public async Task B8_SobacoBatchUploadsAndDownloads()
        {
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sobaco.Ini"));
            using (var bank = Start(new SobacoBank(Seed("Sobaco")), "8252", string.Empty))
            {
                var dta = await Upload(Sobaco, "payments.dta", "DTA");
                var download = Item(SessionTypeDTO.InMt940);
                var accounts = await new FtxCommService().StartUploadFile(Sobaco, Guid.Empty, "accounts.txt", "accounts.txt", null, null, "SBO.ACC.LIST", false,
                    Encoding.ASCII.GetBytes("CH4408252000056781234\r\n"), 23);
                await new FtxCommService().AttachFile(download.Id, accounts, "SBO.ACC.LIST");
                var batch = await Run(Sobaco, new List<BatchLogItemDTO> { Item(SessionTypeDTO.OutDta, dta), download },
                    (field, text) => field == "pwdP2" ? "Geneve-1" : bank.LastCode);

                Assert.Equal(ExecStateDTO.Done, batch.Log.State);
                Assert.All(batch.Items, i => Assert.Equal(ItemExecStateDTO.Done, i.State));
                Assert.Equal(2, batch.Questions.Count);
                Assert.Equal(File.ReadAllBytes(Path.Combine(Repository, "examples", "FtxHost", "payments.dta")), File.ReadAllBytes(bank.Received().Single()));
                Assert.Contains("(Vertrag 8001002): 1 Auftr", await Attached(batch.Items[0], "AUTO.PTK.SBO"));
                Assert.Contains(":86:Zahlung Kunde 1044", await Attached(batch.Items[1], "SBO.ACC.LIST"));
            }
        }

        // B11: password and user id, then the card reader's answer to the bank's challenge; the
        // pain.001 file reaches the bank and the statement the download item.
        [Fact]
        public async Task B11_EFinanceBatchUploadsAndDownloads()
        {
            using (var bank = Start(new EFinanceBank(Seed("EFinance")), "9000", string.Empty))
            {
                var pain = await Upload(EFinance, "pain001.xml", "P001");
                var batch = await Run(EFinance, new List<BatchLogItemDTO> { Item(SessionTypeDTO.OutP001, pain), Item(SessionTypeDTO.InMt940) },
                    (field, text) => field == "pwd" ? "Bern-2026" : field == "txtB2" ? "demo-ef" : bank.LastReaderAnswer);

                Assert.Equal(ExecStateDTO.Done, batch.Log.State);
                Assert.All(batch.Items, i => Assert.Equal(ItemExecStateDTO.Done, i.State));
                Assert.Contains("Eingabe für Lesegerät", batch.Questions[1]);
                Assert.Equal(File.ReadAllBytes(Path.Combine(Repository, "examples", "FtxHost", "pain001.xml")), File.ReadAllBytes(bank.Received().Single()));
                Assert.Contains(":86:Einzahlung Kunde 12", await Attached(batch.Items[1], "940"));
            }
        }

        // B12: the password is stored, the next code of the strike-off list asked; the DTA file
        // reaches the bank, and the job turns the bank's account report into MT940.
        [Fact]
        public async Task B12_AlsariaBatchUploadsAndDownloads()
        {
            await ForgetAlsariaDownloads();
            using (var bank = Start(new AlsariaBank(Seed("Alsaria")), "8307", string.Empty))
            {
                var dta = await Upload(Alsaria, "payments.dta", "DTA");
                var batch = await Run(Alsaria, new List<BatchLogItemDTO> { Item(SessionTypeDTO.OutDta, dta), Item(SessionTypeDTO.InMt940) },
                    (field, text) => bank.NextListCode("55501"));

                Assert.Equal(ExecStateDTO.Done, batch.Log.State);
                Assert.All(batch.Items, i => Assert.Equal(ItemExecStateDTO.Done, i.State));
                Assert.Single(batch.Questions);
                Assert.Equal(DtaFile(), Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(bank.Received().Single())));
                Assert.Contains("angenommen: 1 Auftr", await Attached(batch.Items[0], "AUTO.PTK.SELLAZA"));
                Assert.Contains(":86:Kartenbezug Tankstelle", await Attached(batch.Items[1], "940"));
            }
        }

        /// <summary>The sample DTA file as Alsaria's job sends it: its records of 128 characters, back to back.</summary>
        private static string DtaFile()
        {
            return string.Concat(File.ReadAllLines(Path.Combine(Repository, "examples", "FtxHost", "payments.dta")).Where(l => l.Length > 0));
        }

        /// <summary>The job keeps the day of its last statement download in an INI file attached to the contract.</summary>
        private static async Task ForgetAlsariaDownloads()
        {
            var comm = new FtxCommService();
            foreach (var ini in (await comm.GetAttachedFilesByTag(Alsaria, "Alsaria.ini")).List)
            {
                await comm.DetachFile(Alsaria, ini.Id);
            }
        }

        // A wrong password: CyberIbis asks again with the bank's answer until the user cancels,
        // Sobaco ends at once, EFinance gives up after five attempts with the bank's last answer.
        [Fact]
        public async Task WrongPasswordEndsTheBatch()
        {
            using (var bank = Start(new CyberIbisBank(Seed("CyberIbis")), "6964", "/cyberibis/"))
            {
                var batch = await Run(CyberIbis, new List<BatchLogItemDTO> { Item(SessionTypeDTO.InMt940) },
                    (field, text) => text.Contains("Fehlerhafte Autorisierung") ? null : "falsch");
                Assert.Equal(ExecStateDTO.Failed, batch.Log.State);
                Assert.Equal(2, batch.Questions.Count);
            }
            using (Start(new SobacoBank(Seed("Sobaco")), "8252", string.Empty))
            {
                var batch = await Run(Sobaco, new List<BatchLogItemDTO> { Item(SessionTypeDTO.OutDta) }, (field, text) => "falsch");
                Assert.Equal(ExecStateDTO.Failed, batch.Log.State);
                Assert.Contains("Benutzername oder Passwort ungültig.", batch.LogText);
            }
            using (Start(new EFinanceBank(Seed("EFinance")), "9000", string.Empty))
            {
                var batch = await Run(EFinance, new List<BatchLogItemDTO> { Item(SessionTypeDTO.InMt940) }, (field, text) => "falsch");
                Assert.Equal(ExecStateDTO.Failed, batch.Log.State);
                Assert.Equal(5, batch.Questions.Count);
                Assert.Contains("Teilnehmernummer, Benutzer-ID oder Passwort falsch.", batch.LogText);
            }
        }

        // A wrong second step (list code, mTAN, reader answer) ends the login with the bank's answer;
        // Alsaria asks three times. Alsaria's smart card is a device that isn't there.
        [Fact]
        public async Task WrongCodeEndsTheBatch()
        {
            using (Start(new CyberIbisBank(Seed("CyberIbis")), "6964", "/cyberibis/"))
            {
                var batch = await Run(CyberIbis, new List<BatchLogItemDTO> { Item(SessionTypeDTO.InMt940) }, (field, text) => field == "pwdP2" ? "Zuzwil-17" : "000000");
                Assert.Equal(ExecStateDTO.Failed, batch.Log.State);
                Assert.Contains("Code falsch.", batch.LogText);
            }
            using (Start(new SobacoBank(Seed("Sobaco")), "8252", string.Empty))
            {
                var batch = await Run(Sobaco, new List<BatchLogItemDTO> { Item(SessionTypeDTO.OutDta) }, (field, text) => field == "pwdP2" ? "Geneve-1" : "000000");
                Assert.Equal(ExecStateDTO.Failed, batch.Log.State);
                Assert.Contains("Der Code ist ungültig.", batch.LogText);
            }
            using (Start(new EFinanceBank(Seed("EFinance")), "9000", string.Empty))
            {
                var batch = await Run(EFinance, new List<BatchLogItemDTO> { Item(SessionTypeDTO.InMt940) },
                    (field, text) => field == "pwd" ? "Bern-2026" : field == "txtB2" ? "demo-ef" : "00000000");
                Assert.Equal(ExecStateDTO.Failed, batch.Log.State);
                Assert.Contains("Der Code des Lesegeräts ist falsch.", batch.LogText);
            }
            using (Start(new AlsariaBank(Seed("Alsaria")), "8307", string.Empty))
            {
                var batch = await Run(Alsaria, new List<BatchLogItemDTO> { Item(SessionTypeDTO.InMt940) }, (field, text) => "000000");
                Assert.Equal(ExecStateDTO.Failed, batch.Log.State);
                Assert.Equal(3, batch.Questions.Count);
                Assert.Contains("Der Code der Streichliste ist falsch.", batch.LogText);

                batch = await Run(AlsariaSmartCard, new List<BatchLogItemDTO> { Item(SessionTypeDTO.InMt940) }, (field, text) => "000000");
                Assert.Equal(ExecStateDTO.Failed, batch.Log.State);
                Assert.Empty(batch.Questions);
                Assert.Contains("No smart card found.", batch.LogText);
            }
        }

        // A payment file the bank refuses (a DTA file without its total record, a pain.001 whose
        // count is wrong): the bank keeps it, the item reports the bank's answer, with a warning
        // (CyberIbis, Alsaria) or failed (Sobaco, EFinance).
        [Fact]
        public async Task RefusedFileIsReported()
        {
            var dta = Path.Combine(Path.GetTempPath(), "refused-" + Guid.NewGuid().ToString("N") + ".dta");
            File.WriteAllLines(dta, File.ReadAllLines(Path.Combine(Repository, "examples", "FtxHost", "payments.dta")).Take(4));
            var pain = Path.Combine(Path.GetTempPath(), "refused-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(pain, File.ReadAllText(Path.Combine(Repository, "examples", "FtxHost", "pain001.xml")).Replace("<NbOfTxs>2<", "<NbOfTxs>3<"));

            using (var bank = Start(new CyberIbisBank(Seed("CyberIbis")), "6964", "/cyberibis/"))
            {
                var batch = await Run(CyberIbis, new List<BatchLogItemDTO> { Item(SessionTypeDTO.OutDta, await Upload(CyberIbis, dta, "DTA")) },
                    (field, text) => field == "pwdP2" ? "Zuzwil-17" : bank.ListCode("123", "700100", int.Parse(Regex.Match(text, "Position '(\\d+)'").Groups[1].Value)));
                Assert.Equal(ItemExecStateDTO.DoneWithWarning, batch.Items.Single().State);
                Assert.Contains("<P0><![CDATA[999]]>", batch.Items.Single().DetailInfo);
                Assert.Single(bank.Received());
            }
            using (var bank = Start(new SobacoBank(Seed("Sobaco")), "8252", string.Empty))
            {
                var batch = await Run(Sobaco, new List<BatchLogItemDTO> { Item(SessionTypeDTO.OutDta, await Upload(Sobaco, dta, "DTA")) },
                    (field, text) => field == "pwdP2" ? "Geneve-1" : bank.LastCode);
                Assert.Equal(ItemExecStateDTO.Failed, batch.Items.Single().State);
                Assert.Contains("Datei abgewiesen: Totalrecord (890) fehlt.", batch.Items.Single().DetailInfo);
                Assert.Single(bank.Received());
            }
            using (var bank = Start(new EFinanceBank(Seed("EFinance")), "9000", string.Empty))
            {
                var batch = await Run(EFinance, new List<BatchLogItemDTO> { Item(SessionTypeDTO.OutP001, await Upload(EFinance, pain, "P001")) },
                    (field, text) => field == "pwd" ? "Bern-2026" : field == "txtB2" ? "demo-ef" : bank.LastReaderAnswer);
                Assert.Equal(ItemExecStateDTO.Failed, batch.Items.Single().State);
                Assert.Contains("Datei abgewiesen: NbOfTxs 3 statt 2", batch.Items.Single().DetailInfo);
                Assert.Single(bank.Received());
            }
            using (var bank = Start(new AlsariaBank(Seed("Alsaria")), "8307", string.Empty))
            {
                var batch = await Run(Alsaria, new List<BatchLogItemDTO> { Item(SessionTypeDTO.OutDta, await Upload(Alsaria, dta, "DTA")) },
                    (field, text) => bank.NextListCode("55501"));
                Assert.Equal(ItemExecStateDTO.DoneWithWarning, batch.Items.Single().State);
                Assert.Contains("abgewiesen: Totalrecord (890) fehlt.", batch.Items.Single().DetailInfo);
                Assert.Single(bank.Received());
            }
        }
    }
}

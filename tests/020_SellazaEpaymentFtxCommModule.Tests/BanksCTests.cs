using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Banks.StandIn;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.Service.ProcessLogic;
using Xunit;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    // Finnova, DirectNet, EvvizaNet, SellazaEBanking: each job runs a batch from
    // ExecuteBatch against its bank's stand-in (stubs/Banks, seeded with stubs/Banks/data/<bank>), the
    // second factors answered as the batch's user input.
    public class BanksCTests : IDisposable
    {
        /// <summary>
        /// The banks' settings in isclnt.config.txt point the jobs at the stand-ins; they are undone
        /// after each test, as other tests (BankLoginTests) use the same bank (445) unchanged.
        /// </summary>
        public void Dispose()
        {
            foreach (var bank in new[] { "445", "DEMOEVZ", "444" })
            {
                BankBatch.Config(bank, "OverwriteParameters", "N");
            }
            BankBatch.Config("DirectNetTest", "OverrideUrl", "");
        }

        /// <summary>The answer to a question: each field to fill in gets the value, a choice its first item, and OK (Cancel for null) is pressed.</summary>
        private static MetaXchangeDTO Fill(MetaXchangeDTO question, string value)
        {
            foreach (var field in question.MetaPage.Items.OfType<MetaDataStringDTO>().Where(f => !f.IsReadOnly))
            {
                field.Data = value;
            }
            foreach (var choice in question.MetaPage.Items.OfType<MetaDataChoiceDTO>())
            {
                choice.Data = choice.Items.First();
            }
            question.Buttons.Data = value == null ? question.Buttons.Cancel : question.Buttons.Default;
            return question;
        }

        /// <summary>A DTA file with one payment order (827) and its total record (890), one 128-character record a line.</summary>
        private static readonly string Dta = string.Concat(new[]
        {
            "01000000            000002612141234567ABCDE0000182700ABCDEREF0000001CH9300762011623852957   261215CHF1250,50",
            "02Muster AG               Bahnhofstrasse 1        8001 Zuerich",
            "03/C/CH5604835012345678009      Lieferant GmbH",
            "04Rechnung 4711",
            "01000000            000002612141234567ABCDE00002890001250,500",
        }.Select(r => r.PadRight(128) + "\r\n"));

        private const string Pain001 = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03\"><CstmrCdtTrfInitn>"
            + "<GrpHdr><MsgId>MSG-28</MsgId><NbOfTxs>1</NbOfTxs></GrpHdr><PmtInf><CdtTrfTxInf><Amt><InstdAmt Ccy=\"CHF\">99.50</InstdAmt></Amt></CdtTrfTxInf></PmtInf></CstmrCdtTrfInitn></Document>";

        /// <summary>A file of the FTX file store to be sent, with the path it came from (the DTA uploads send it as the file's name).</summary>
        private static Task<Guid> Store(ContractDetailDTO contract, string name, string content)
        {
            var bytes = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(content);
            return new FtxIntraService().StartUploadFile(contract.Id, Guid.Empty, name, @"C:\out\" + name, name.ToUpperInvariant(), @"C:\OUT\" + name.ToUpperInvariant(), Path.GetExtension(name).TrimStart('.'), false, bytes, bytes.Length);
        }

        /// <summary>A soft certificate made for the test: its public part written to cer, the PFX (password zertifikat) stored for the contract.</summary>
        private static async Task<Guid> SoftCertificate(ContractDetailDTO contract, string cer)
        {
            var folder = Path.Combine(Path.GetTempPath(), "soft-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            BankServer.SelfSigned(folder, "/CN=" + contract.Number, 2, "zertifikat");
            BankServer.OpenSsl("x509 -in cert.pem -outform der -out \"" + cer + "\"", folder);
            var pfx = File.ReadAllBytes(Path.Combine(folder, "cert.pfx"));
            Directory.Delete(folder, true);
            return await new FtxIntraService().StartUploadFile(contract.Id, Guid.Empty, "soft.pfx", @"C:\keys\soft.pfx", "SOFT.PFX", @"C:\KEYS\SOFT.PFX", "PFX", true, pfx, pfx.Length);
        }

        /// <summary>The batch's items, which must have ended in the states given.</summary>
        private static async Task<List<BatchLogItemDTO>> Items(BatchLogDTO batch, params ItemExecStateDTO[] states)
        {
            var items = await BankBatch.Items(batch);
            Assert.True(states.SequenceEqual(items.Select(i => i.State)), string.Join("\n", items.Select(i => i.State + " " + i.DetailInfo)) + await BankBatch.Log(batch));
            return items;
        }

        private static BankBatch Finnova()
        {
            var bank = BankBatch.WithData("Finnova", seed => new FinnovaBank(seed));
            BankBatch.Config("445", "OverwriteParameters", "Y");
            BankBatch.Config("445", "URL", "localhost:" + bank.Bank.Port);
            BankBatch.Config("445", "HTTPS", "Y");
            return bank;
        }

        private static Task<ContractDetailDTO> FinnovaContract(string number, string password)
        {
            return BankBatch.NewContract("445", ContractTypeDTO.Finnova, AuthModeDTO.MTan, number, part => ((FinnovaStandardContractDTO)part).Password = password);
        }

        private static BankBatch DirectNet()
        {
            var bank = BankBatch.WithData("DirectNet", seed => new DirectNetBank(seed));
            BankBatch.Config("DirectNetTest", "OverrideUrl", bank.Bank.Url + "/dn/c/d/dxi20/serviceinterface.do");
            return bank;
        }

        private static BankBatch EvvizaNet(bool http = false)
        {
            var bank = BankBatch.WithData("EvvizaNet", seed => new EvvizaNetBank(seed) { Tls = !http });
            foreach (var value in new[] { "EVVIZA_BASE_AUTH_USER=ftx", "EVVIZA_BASE_AUTH_PWD=ftx-secret", "FILE_UPLOAD_URL_OPERATION=/payment/files", "FILE_DOWNLOAD_URL_OPERATION=/documents/files" })
            {
                BankBatch.Config("EvvizaNet", value.Split('=')[0], value.Split('=')[1]);
            }
            foreach (var value in new[] { "OverwriteParameters=Y", "fqdn=localhost:" + bank.Bank.Port, "CredentialsU=ftx", "CredentialsP=ftx-secret", "ForceHTTP=" + (http ? "Y" : "N") })
            {
                BankBatch.Config("DEMOEVZ", value.Split('=')[0], value.Split('=')[1]);
            }
            return bank;
        }

        private static BankBatch Sellaza()
        {
            var bank = BankBatch.WithData("SellazaEBanking", seed => new SellazaEBankingBank(seed));
            BankBatch.Config("444", "OverwriteParameters", "Y");
            BankBatch.Config("444", "Fqdn", "localhost:" + bank.Bank.Port);
            return bank;
        }

        // Finnova (standard contract): the password and the SMS code, a DTA upload (a place name with an
        // umlaut) and the MT940 download of the contract's accounts (the account overview first, then
        // each account, each confirmed), the camt.054 credit notifications (which have no
        // confirmation) and the camt.053 statement (confirmed).
        [Fact]
        public async Task FinnovaBatchUploadsDtaAndDownloadsMt940()
        {
            using (var bank = Finnova())
            {
                var contract = await FinnovaContract("4711", "geheim1");
                var umlaut = Dta.Replace("Zuerich", "Zürich ");
                var dta = await Store(contract, "pay.dta", umlaut);

                var batch = await BankBatch.Run(contract, q => Fill(q, bank.Bank.LastCode),
                    new BatchLogItemDTO { Type = SessionTypeDTO.OutDta, FileIds = new List<Guid> { dta } },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InC054 },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InC053 });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                var items = await Items(batch, ItemExecStateDTO.Done, ItemExecStateDTO.Done, ItemExecStateDTO.Done, ItemExecStateDTO.Done);
                Assert.Equal(umlaut.Replace("\r", string.Empty), BankServer.Latin1.GetString(File.ReadAllBytes(bank.Bank.Received().Single())).Replace("\r", string.Empty));
                Assert.Contains("camt.053", await BankBatch.Content(BankBatch.Files(items[3]).Single()));
                Assert.Contains("übernommen (1 Aufträge)", items[0].DetailInfo);
                Assert.Contains("<Amt Ccy=\"CHF\">120.50</Amt>", await BankBatch.Content(BankBatch.Files(items[2]).First()));
                var statements = await BankBatch.Content(BankBatch.Files(items[1]).Single());
                Assert.Contains(":25:4451111111", statements);
                Assert.Contains(":25:4452222222", statements);
                Assert.Contains(":86:Zahlung Lieferant Muster AG", statements);
            }
        }

        // Finnova (soft certificate contract): the bank's challenge signed with the contract's key, an ESR
        // download of the credits up to yesterday.
        [Fact]
        public async Task FinnovaSoftCertificateSignsTheChallenge()
        {
            using (var bank = Finnova())
            {
                var contract = await BankBatch.NewContract("445", ContractTypeDTO.Finnova, AuthModeDTO.SoftCert, "4712", part => { });
                var certificate = await SoftCertificate(contract, Path.Combine(bank.Seed, "4712.cer"));
                await new FtxIntraService().SaveContract(new FinnovaSoftCertContractDTO { Contract = contract, Password = "geheim1", CertificateFileId = certificate, CertificatePass = "zertifikat" });

                var batch = await BankBatch.Run(contract, q => Fill(q, null), new BatchLogItemDTO { Type = SessionTypeDTO.InEsr });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                var records = (await BankBatch.Content(BankBatch.Files((await BankBatch.Items(batch)).Single()).Single())).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(new[] { "002", "002", "999" }, records.Select(r => r.Substring(0, 3)).ToArray());
                Assert.Contains("000000000000000000000471101", records[0]);
            }
        }

        // Finnova (photo-TAN contract): the bank's challenge, a PNG of the code, is stored as the picture the
        // code dialog shows, byte for byte; the code read from it logs in.
        [Fact]
        public async Task FinnovaPhotoTanShowsTheChallengePicture()
        {
            using (var bank = Finnova())
            {
                var contract = await FinnovaContract("4715", "geheim1");

                var batch = await BankBatch.Run(contract, q => Fill(q, bank.Bank.LastCode), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 };
                var files = new List<byte[]>();
                foreach (var file in BankBatch.Files((await BankBatch.Items(batch)).Single()))
                {
                    files.Add(File.ReadAllBytes(await new FtxIntraService().GetFilePath(file)));
                }
                Assert.Contains(files, f => f.Take(png.Length).SequenceEqual(png));
            }
        }

        // DirectNet: user id, password, the SMS code and the contract collection, a DTA upload (a name with a
        // plus sign), the MT940 file (confirmed by its status update) and an e-document (with its
        // modify ticket). A user holding an initial password is asked for a new one, which the bank
        // takes and the next login uses. A user holding two tokens logs in with the securesign one (its
        // type, not its name, tells it): its challenge is shown as an image, answered with the code the
        // image shows.
        [Fact]
        public async Task DirectNetBatchUploadsDtaAndDownloadsMt940AndEDocuments()
        {
            using (var bank = DirectNet())
            {
                var contract = await BankBatch.NewContract("DEMODXI", ContractTypeDTO.DirectNet, AuthModeDTO.MTan, "DN123456", part => ((DirectNetContractDTO)part).Password = "geheim123");
                var plus = Dta.Replace("Muster AG  ", "Muster + Co");
                var dta = await Store(contract, "pay.dta", plus);

                var batch = await BankBatch.Run(contract, q => Fill(q, bank.Bank.LastCode),
                    new BatchLogItemDTO { Type = SessionTypeDTO.OutDta, FileIds = new List<Guid> { dta } },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InEDoc });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                var items = await Items(batch, ItemExecStateDTO.Done, ItemExecStateDTO.Done, ItemExecStateDTO.Done);
                Assert.Equal(plus.Replace("\r", string.Empty), File.ReadAllText(bank.Bank.Received().Single()).Replace("\r", string.Empty));
                Assert.Contains(":25:0815-2", await BankBatch.Content(BankBatch.Files(items[1]).Single()));
                var documents = BankBatch.Files(items[2]);
                Assert.Contains("<Filename>Kontoauszug.pdf</Filename>", await BankBatch.Content(documents[0]));
                Assert.StartsWith("%PDF", await BankBatch.Content(documents[1]));

                var initial = await BankBatch.NewContract("DEMODXI", ContractTypeDTO.DirectNet, AuthModeDTO.MTan, "DN777777", part => ((DirectNetContractDTO)part).Password = "start123");
                var asked = 0;
                for (var run = 0; run < 2; run++)
                {
                    batch = await BankBatch.Run(initial, q =>
                    {
                        var password = q.MetaPage.Items.OfType<MetaDataPasswordDTO>().Any();
                        asked += password ? 1 : 0;
                        return Fill(q, password ? "neu-7777" : bank.Bank.LastCode);
                    }, new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                    await Items(batch, ItemExecStateDTO.Done);
                }
                Assert.Equal(1, asked);

                // The securesign dialog first empties the Tmp folder of the working folder (018's
                // EmptyTempFolder), which must be there.
                Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "Tmp"));
                var tokens = await BankBatch.NewContract("DEMODXI", ContractTypeDTO.DirectNet, AuthModeDTO.MTan, "DN888888", part => ((DirectNetContractDTO)part).Password = "geheim123");
                var image = new byte[0];
                batch = await BankBatch.Run(tokens, q =>
                {
                    var shown = q.MetaPage.Items.OfType<MetaDataImageDTO>().SingleOrDefault();
                    image = shown == null ? image : File.ReadAllBytes(shown.Label);
                    return Fill(q, bank.Bank.LastCode);
                }, new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                await Items(batch, ItemExecStateDTO.Done);
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Take(4).ToArray());
            }
        }

        // EvvizaNet: SMS login, a DTA upload signed with the SMS code, a pain.001 signed in the mobile app
        // (the login too), and the MT940 documents as a ZIP in pages, each acknowledged; a download
        // path the bank doesn't know (404) ends the item. With ForceHTTP all of it goes over HTTP.
        [Fact]
        public async Task EvvizaNetBatchesSignUploadsAndDownloadDocuments()
        {
            using (var bank = EvvizaNet())
            {
                var evviza = (EvvizaNetBank)bank.Bank;
                var contract = await BankBatch.NewContract("DEMOEVZ", ContractTypeDTO.EvvizaNet, AuthModeDTO.MTan, "EV1001", part => ((EvvizaNetContractDTO)part).Password = "geheim12");
                var dta = await Store(contract, "pay.dta", Dta);

                var batch = await BankBatch.Run(contract, q => Fill(q, bank.Bank.LastCode),
                    new BatchLogItemDTO { Type = SessionTypeDTO.OutDta, FileIds = new List<Guid> { dta } },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                var items = await Items(batch, ItemExecStateDTO.Done, ItemExecStateDTO.DoneNoData);
                Assert.Contains("\"paymentCount\":\"1\"", items[0].DetailInfo);
                Assert.Contains("\"totalAmount\":\"1250.50\"", items[0].DetailInfo);
                Assert.Equal(Dta.Replace("\r", string.Empty), File.ReadAllText(bank.Bank.Received().Single()).Replace("\r", string.Empty));
                var zip = await new FtxIntraService().GetFilePath(BankBatch.Files(items[1]).Single());
                using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
                {
                    Assert.Equal(3, archive.Entries.Count(e => e.Name.StartsWith("MT_940_CH9300762011623852957_")));
                }

                var app = await BankBatch.NewContract("DEMOEVZ", ContractTypeDTO.EvvizaNet, AuthModeDTO.PhotoTan, "EV1002", part => ((EvvizaNetContractDTO)part).Password = "geheim12");
                var pain = await Store(app, "pain.xml", Pain001);
                batch = await BankBatch.Run(app, q =>
                {
                    using (var client = new WebClient { Credentials = new NetworkCredential("ftx", "ftx-secret") })
                    {
                        client.UploadString(bank.Bank.Url + "/app/confirm", evviza.LastChallenge);
                    }
                    return Fill(q, string.Empty);
                }, new BatchLogItemDTO { Type = SessionTypeDTO.OutP001, FileIds = new List<Guid> { pain } });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                Assert.Equal(ItemExecStateDTO.Done, (await BankBatch.Items(batch)).Single().State);
                Assert.Equal(Pain001, File.ReadAllText(bank.Bank.Received().Last()));

                BankBatch.Config("EvvizaNet", "FILE_DOWNLOAD_URL_OPERATION", "/documents/unknown");
                batch = await BankBatch.Run(contract, q => Fill(q, bank.Bank.LastCode), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                await Items(batch, ItemExecStateDTO.Failed);
                Assert.Contains("Unbekannte Anfrage GET /IHB_Mobile/documents/unknown.", await BankBatch.Log(batch));
            }
            using (var bank = EvvizaNet(true))
            {
                var contract = await BankBatch.NewContract("DEMOEVZ", ContractTypeDTO.EvvizaNet, AuthModeDTO.MTan, "EV1001", part => ((EvvizaNetContractDTO)part).Password = "geheim12");
                var batch = await BankBatch.Run(contract, q => Fill(q, bank.Bank.LastCode), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                await Items(batch, ItemExecStateDTO.DoneNoData);
            }
        }

        // SellazaEBanking (mTAN contract): contract, password and the SMS code, a DTA upload (signed at once, a
        // place name with an umlaut) and the new MT940 statements; e-documents have no query of their
        // own ("Unknown Downloadtype"); no MT571 is waiting. A contract holding an initial password must
        // define a new one (code 5): the SMS code and the new password, asked together, go to the bank
        // together, and the next login uses the new password.
        [Fact]
        public async Task SellazaEBankingBatchUploadsDtaAndDownloadsMt940()
        {
            using (var bank = Sellaza())
            {
                var contract = await BankBatch.NewContract("444", ContractTypeDTO.SellazaEBanking, AuthModeDTO.MTan, "4711", part => ((SellazaEBankingStandardContractDTO)part).Password = "geheim12");
                var umlaut = Dta.Replace("Zuerich", "Zürich ");
                var dta = await Store(contract, "pay.dta", umlaut);

                var batch = await BankBatch.Run(contract, q => Fill(q, bank.Bank.LastCode),
                    new BatchLogItemDTO { Type = SessionTypeDTO.OutDta, FileIds = new List<Guid> { dta } },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InEDoc },
                    new BatchLogItemDTO { Type = SessionTypeDTO.InMt571 });

                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                var items = await Items(batch, ItemExecStateDTO.Done, ItemExecStateDTO.Done, ItemExecStateDTO.Failed, ItemExecStateDTO.DoneNoData);
                Assert.Contains("DtaPaymentsCount", items[0].DetailInfo);
                Assert.Contains("FileStatus = \"1\"", items[0].DetailInfo);
                Assert.Equal(umlaut.Replace("\r", string.Empty), BankServer.Latin1.GetString(File.ReadAllBytes(bank.Bank.Received().Single())).Replace("\r", string.Empty));
                Assert.Contains(":86:Abonnement", await BankBatch.Content(BankBatch.Files(items[1]).Single()));
                Assert.Contains("Unknown Downloadtype", items[2].DetailInfo);

                var initial = await BankBatch.NewContract("444", ContractTypeDTO.SellazaEBanking, AuthModeDTO.MTan, "4715", part => ((SellazaEBankingStandardContractDTO)part).Password = "start123");
                var asked = 0;
                for (var run = 0; run < 2; run++)
                {
                    batch = await BankBatch.Run(initial, q =>
                    {
                        var password = q.MetaPage.Items.OfType<MetaDataPasswordDTO>().SingleOrDefault();
                        Fill(q, bank.Bank.LastCode);
                        if (password != null)
                        {
                            asked++;
                            password.Data = "neu-4715";
                        }
                        return q;
                    }, new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                    Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                }
                Assert.Equal(1, asked);
            }
        }

        // SellazaEBanking (matrix card, soft certificate, hardware token): the code at the card's position asked;
        // the client certificate's first login activates it and replaces its initial password; the
        // hardware token is a device: no token is present.
        [Fact]
        public async Task SellazaEBankingMatrixCardSoftCertificateAndHardwareToken()
        {
            using (var bank = Sellaza())
            {
                var sellaza = (SellazaEBankingBank)bank.Bank;
                var matrix = await BankBatch.NewContract("444", ContractTypeDTO.SellazaEBanking, AuthModeDTO.EMatrix, "4712", part => ((SellazaEBankingEMatrixContractDTO)part).Password = "geheim12");
                var batch = await BankBatch.Run(matrix, q => Fill(q, sellaza.MatrixCode("4712", Regex.Match(q.MetaPage.Items.First().Label, "Position '(..)'").Groups[1].Value)),
                    new BatchLogItemDTO { Type = SessionTypeDTO.InEsr });
                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                Assert.Contains("000000000000000000000471201", await BankBatch.Content(BankBatch.Files((await BankBatch.Items(batch)).Single()).Single()));

                var cert = await BankBatch.NewContract("444", ContractTypeDTO.SellazaEBanking, AuthModeDTO.SoftCert, "4713", part => { });
                var certificate = await SoftCertificate(cert, Path.Combine(bank.Seed, "4713.cer"));
                await new FtxIntraService().SaveContract(new SellazaEBankingSoftCertContractDTO
                {
                    Contract = cert, Password = "meins123", InitialPassword = "start123", CodeA = "ACODE-4713", CodeB = "BCODE-4713", CertificateFileId = certificate, CertificatePass = "zertifikat"
                });
                batch = await BankBatch.Run(cert, q => Fill(q, null), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                Assert.True(ExecStateDTO.Done == batch.State, await BankBatch.Log(batch));
                Assert.Contains(":86:Lohn", await BankBatch.Content(BankBatch.Files((await BankBatch.Items(batch)).Single()).Single()));
                Assert.Contains("new_password=xxx", await BankBatch.Log(batch));

                var token = await BankBatch.NewContract("444", ContractTypeDTO.SellazaEBanking, AuthModeDTO.HwTokenConnected, "4714", part => { });
                batch = await BankBatch.Run(token, q => Fill(q, null), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Contains("No hardware token present.", await BankBatch.Log(batch));
            }
        }

        // A wrong password ends the login with each bank's own refusal: Finnova's E1062 (fatal),
        // DirectNet's code 10, EvvizaNet's 10010, SellazaEBanking's code 1 after three attempts.
        [Fact]
        public async Task WrongPasswordsEndTheLoginWithTheBanksRefusal()
        {
            var cases = new List<Tuple<Func<BankBatch>, Func<Task<ContractDetailDTO>>, string>>
            {
                Tuple.Create<Func<BankBatch>, Func<Task<ContractDetailDTO>>, string>(Finnova, () => FinnovaContract("4711", "falsch"), "Vertragsnummer oder Passwort ungültig."),
                Tuple.Create<Func<BankBatch>, Func<Task<ContractDetailDTO>>, string>(DirectNet, () => BankBatch.NewContract("DEMODXI", ContractTypeDTO.DirectNet, AuthModeDTO.MTan, "DN123456", part => ((DirectNetContractDTO)part).Password = "falsch12"), "Identifikation oder Passwort ungültig."),
                Tuple.Create<Func<BankBatch>, Func<Task<ContractDetailDTO>>, string>(() => EvvizaNet(), () => BankBatch.NewContract("DEMOEVZ", ContractTypeDTO.EvvizaNet, AuthModeDTO.MTan, "EV1001", part => ((EvvizaNetContractDTO)part).Password = "falsch"), "Das Passwort ist falsch."),
                Tuple.Create<Func<BankBatch>, Func<Task<ContractDetailDTO>>, string>(Sellaza, () => BankBatch.NewContract("444", ContractTypeDTO.SellazaEBanking, AuthModeDTO.MTan, "4711", part => ((SellazaEBankingStandardContractDTO)part).Password = "falsch"), "Vertragsnummer oder Passwort ungültig."),
            };
            foreach (var c in cases)
            {
                using (var bank = c.Item1())
                {
                    var batch = await BankBatch.Run(await c.Item2(), q => Fill(q, null), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                    Assert.Equal(ExecStateDTO.Failed, batch.State);
                    Assert.Contains(c.Item3, await BankBatch.Log(batch));
                    Assert.Empty(BankBatch.Files((await BankBatch.Items(batch)).Single()));
                }
            }
        }

        // A wrong code: Finnova asks again after "Streichlistencode falsch." and gives up at the
        // third (E1063); DirectNet's code 11 and EvvizaNet's 10013 end the login; a cancelled
        // SellazaEBanking code ends it as cancelled by the user.
        [Fact]
        public async Task WrongCodesEndTheLogin()
        {
            using (var bank = Finnova())
            {
                var asked = 0;
                var batch = await BankBatch.Run(await FinnovaContract("4711", "geheim1"), q => Fill(q, (++asked).ToString("D6")), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Equal(3, asked);
                Assert.Contains("Zu viele Fehlversuche.", await BankBatch.Log(batch));
            }
            using (var bank = DirectNet())
            {
                var contract = await BankBatch.NewContract("DEMODXI", ContractTypeDTO.DirectNet, AuthModeDTO.MTan, "DN123456", part => ((DirectNetContractDTO)part).Password = "geheim123");
                var batch = await BankBatch.Run(contract, q => Fill(q, "000000"), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Contains("Der Code ist ungültig.", await BankBatch.Log(batch));
            }
            using (var bank = EvvizaNet())
            {
                var contract = await BankBatch.NewContract("DEMOEVZ", ContractTypeDTO.EvvizaNet, AuthModeDTO.MTan, "EV1001", part => ((EvvizaNetContractDTO)part).Password = "geheim12");
                var batch = await BankBatch.Run(contract, q => Fill(q, "000000"), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Contains("Der SMS-Code ist falsch.", await BankBatch.Log(batch));
            }
            using (var bank = Sellaza())
            {
                var contract = await BankBatch.NewContract("444", ContractTypeDTO.SellazaEBanking, AuthModeDTO.MTan, "4711", part => ((SellazaEBankingStandardContractDTO)part).Password = "geheim12");
                var batch = await BankBatch.Run(contract, q => Fill(q, null), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Contains("TAN / CODE not received! Session cancelled by the user!", await BankBatch.Log(batch));
            }
        }

        // A signature the bank rejects: Finnova's challenge signed with a key that is not the
        // contract's (E1064), a SellazaEBanking client certificate the bank doesn't know (code 2).
        [Fact]
        public async Task SignaturesWithAnotherKeyAreRejected()
        {
            using (var bank = Finnova())
            {
                var contract = await BankBatch.NewContract("445", ContractTypeDTO.Finnova, AuthModeDTO.SoftCert, "4712", part => { });
                await SoftCertificate(contract, Path.Combine(bank.Seed, "4712.cer"));
                var other = await SoftCertificate(contract, Path.Combine(bank.Seed, "other.cer"));
                await new FtxIntraService().SaveContract(new FinnovaSoftCertContractDTO { Contract = contract, Password = "geheim1", CertificateFileId = other, CertificatePass = "zertifikat" });
                var batch = await BankBatch.Run(contract, q => Fill(q, null), new BatchLogItemDTO { Type = SessionTypeDTO.InEsr });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Contains("Die Signatur der Challenge ist ungültig.", await BankBatch.Log(batch));
            }
            using (var bank = Sellaza())
            {
                var contract = await BankBatch.NewContract("444", ContractTypeDTO.SellazaEBanking, AuthModeDTO.SoftCert, "4713", part => { });
                await SoftCertificate(contract, Path.Combine(bank.Seed, "4713.cer"));
                var other = await SoftCertificate(contract, Path.Combine(bank.Seed, "other.cer"));
                await new FtxIntraService().SaveContract(new SellazaEBankingSoftCertContractDTO { Contract = contract, Password = "meins123", CertificateFileId = other, CertificatePass = "zertifikat" });
                var batch = await BankBatch.Run(contract, q => Fill(q, null), new BatchLogItemDTO { Type = SessionTypeDTO.InMt940 });
                Assert.Equal(ExecStateDTO.Failed, batch.State);
                Assert.Contains("Kein gültiges Zertifikat.", await BankBatch.Log(batch));
            }
        }

        // A file the bank refuses (a DTA without payment orders) is kept by none and reported by
        // each job: Finnova's E2002 and DirectNet's code 20 fail the item, EvvizaNet's 422 ends it
        // (terminated), SellazaEBanking's code 20 gives a warning.
        [Fact]
        public async Task RefusedFilesAreReportedAsTheJobsReportThem()
        {
            var cases = new List<Tuple<Func<BankBatch>, Func<Task<ContractDetailDTO>>, ItemExecStateDTO>>
            {
                Tuple.Create<Func<BankBatch>, Func<Task<ContractDetailDTO>>, ItemExecStateDTO>(Finnova, () => FinnovaContract("4711", "geheim1"), ItemExecStateDTO.DoneWithWarning),
                Tuple.Create<Func<BankBatch>, Func<Task<ContractDetailDTO>>, ItemExecStateDTO>(DirectNet, () => BankBatch.NewContract("DEMODXI", ContractTypeDTO.DirectNet, AuthModeDTO.MTan, "DN123456", part => ((DirectNetContractDTO)part).Password = "geheim123"), ItemExecStateDTO.Failed),
                Tuple.Create<Func<BankBatch>, Func<Task<ContractDetailDTO>>, ItemExecStateDTO>(() => EvvizaNet(), () => BankBatch.NewContract("DEMOEVZ", ContractTypeDTO.EvvizaNet, AuthModeDTO.MTan, "EV1001", part => ((EvvizaNetContractDTO)part).Password = "geheim12"), ItemExecStateDTO.Failed),
                Tuple.Create<Func<BankBatch>, Func<Task<ContractDetailDTO>>, ItemExecStateDTO>(Sellaza, () => BankBatch.NewContract("444", ContractTypeDTO.SellazaEBanking, AuthModeDTO.MTan, "4711", part => ((SellazaEBankingStandardContractDTO)part).Password = "geheim12"), ItemExecStateDTO.DoneWithWarning),
            };
            foreach (var c in cases)
            {
                using (var bank = c.Item1())
                {
                    var contract = await c.Item2();
                    var dta = await Store(contract, "empty.dta", "Keine Zahlungen\r\n");
                    var batch = await BankBatch.Run(contract, q => Fill(q, bank.Bank.LastCode), new BatchLogItemDTO { Type = SessionTypeDTO.OutDta, FileIds = new List<Guid> { dta } });
                    var item = (await BankBatch.Items(batch)).Single();
                    var log = await BankBatch.Log(batch);
                    Assert.True(c.Item3 == item.State, item.State + " " + item.DetailInfo + log);
                    Assert.True(log.Contains("abgewiesen: Keine gültigen Aufträge."), log);
                    Assert.Empty(bank.Bank.Received());
                }
            }
        }
    }
}

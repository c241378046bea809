using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EbicsBank;
using Xunit;

namespace NorviVo.Tests
{
    /// <summary>
    /// NorviVo against the EBICS bank stand-in (stubs/EbicsBank), started as the FTX scheduler starts
    /// it: the key exchange of the contract dialog (INI, HIA, HPB, accepting the bank's keys)
    /// and scheduled transfers through ClassEClientJob1.
    /// </summary>
    public class EbicsBankTests
    {
        private static readonly TimeSpan TimeLimit = TimeSpan.FromMinutes(2);

        [Fact]
        public void TheContractDialogExchangesTheKeysWithTheBank()
        {
            using (var bank = new Bank())
            {
                bank.SendIniAndHia();
                Assert.Equal("Ready", bank.Server.GetSubscriberState("PARTNER1", "USER1"));
                bank.FetchAndAcceptBankKeys();

                ClassClientConfiguration config = bank.LoadContract();
                config.GetContractParameters(null, out _, out _, out _, out _, out _, out _, out _, out _, out int state, out _, out _);
                Assert.Equal(5, state);

                // The VEU dialog's HVZ fetches the bank's signature folder and lists its orders.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(bank.Folder, "bank", "download", "HVZ")).FullName, "hvz.xml"), ContractDialogTests.Hvz);
                new DialogScript()
                    .On<FormEbicsContract1>(form => DialogScript.Field<ToolStripMenuItem>(form, "vEUUnterschriftenmappeToolStripMenuItem").PerformClick())
                    .OnMessage(text => Assert.Contains("Cannot find file", text))
                    .On<FormEbicsVeuMain1>(veu => DialogScript.Click(veu, "buttonHVZ"))
                    .OnMessage(text => Assert.Contains("Receive HVZ: SUCCESS", text))
                    .On<FormEbicsVeuMain1>(veu =>
                    {
                        Assert.Equal("A001", DialogScript.Field<DataGridView>(veu, "dataGridViewOrders").Rows[0].Cells["orderIDDataGridViewTextBoxColumn"].Value);
                        veu.Close();
                    })
                    .On<FormEbicsContract1>(form => form.Close())
                    .Run(() => ContractDialogTests.StartNorviVo(bank.Folder, "1", bank.Db, bank.Ftx, bank.Log), TimeLimit);
            }
        }

        [Fact]
        public void ScheduledJobsUploadAnOrderAndDownloadAStatementWithReceipt()
        {
            using (var bank = new Bank())
            {
                bank.SendIniAndHia();
                bank.FetchAndAcceptBankKeys();
                string payment = Path.Combine(bank.Folder, "payment.xml");
                File.WriteAllText(payment, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Document xmlns=\"http://www.six-interbank-clearing.com/de/pain.001.001.03.ch.02.xsd\"><CstmrCdtTrfInitn/></Document>");
                string mailbox = Directory.CreateDirectory(Path.Combine(bank.Folder, "bank", "download", "STA")).FullName;
                File.WriteAllText(Path.Combine(mailbox, "statement.sta"), ":20:STMT1\r\n:25:CH9300762011623852957\r\n:60F:C240501CHF1000,00\r\n:62F:C240501CHF1000,00\r\n");

                // Job 130 uploads pain.001, which bank 98 takes as order type XE2.
                ContractDialogTests.StartNorviVo(bank.Folder, "130", bank.Db, bank.Ftx, bank.Log, payment);
                string kept = Directory.GetFiles(Path.Combine(bank.Folder, "bank", "upload"), "PARTNER1.USER1.XE2.*").Single(f => !f.EndsWith(".signature.xml"));
                Assert.Equal(File.ReadAllBytes(payment), File.ReadAllBytes(kept));

                // Job 200 downloads the MT940 statement (STA) and confirms it with a receipt.
                string statement = Path.Combine(bank.Folder, "statement.sta");
                ContractDialogTests.StartNorviVo(bank.Folder, "200", bank.Db, bank.Ftx, bank.Log, statement);
                Assert.Equal(File.ReadAllText(Path.Combine(bank.Folder, "bank", "delivered", "STA", "statement.sta")), File.ReadAllText(statement));
                Assert.Empty(Directory.GetFiles(mailbox));
                Assert.Equal(2, File.ReadAllLines(Path.Combine(bank.Folder, "Renvonor.txt")).Count(l => l.StartsWith("JobResult\t7\t1\t")));

                // Job 259 takes the order type from the job's entry in the modem ini text, here below a section header.
                File.WriteAllText(Path.Combine(mailbox, "statement2.sta"), ":20:STMT2\r\n");
                ContractDialogTests.StartNorviVo(bank.Folder, "259", bank.Db, bank.Ftx, bank.Log, "generic.sta", "[Modem]\r\n7.EBICS=RCV:STA;");
                Assert.Equal(":20:STMT2\r\n", File.ReadAllText(Path.Combine(bank.Folder, "generic.sta")));
            }
        }

        [Fact]
        public void AZippedStatementThatCannotBeExtractedFailsTheDownloadAndStaysUnderItsName()
        {
            using (var bank = new Bank())
            {
                bank.SendIniAndHia();
                bank.FetchAndAcceptBankKeys();
                // "PK" marks the order data as a zip, but the rest is no archive.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(bank.Folder, "bank", "download", "STA")).FullName, "statement.zip"), "PK corrupt");
                string statement = Path.Combine(bank.Folder, "statement.sta");
                ContractDialogTests.StartNorviVo(bank.Folder, "200", bank.Db, bank.Ftx, bank.Log, statement);
                Assert.Contains(File.ReadAllLines(Path.Combine(bank.Folder, "Renvonor.txt")), l => l.StartsWith("JobResult\t7\t9\t"));
                Assert.Equal("PK corrupt", File.ReadAllText(statement));
            }
        }

        [Fact]
        public void HpbIsRefusedWhenTheBankNamesAnotherEncryptionKey()
        {
            using (var bank = new Bank())
            {
                bank.SendIniAndHia();
                // The bank holds the encryption key of HIA; the contract now has another one, so
                // the digest of the key the bank encrypted for is not the contract's.
                ClassClientConfiguration config = bank.LoadContract();
                var newKey = new ClassKeyHandling();
                newKey.CreateRsaKeys();
                config.dataSetClientConfig.DataTableMyKeys.Single(k => k.Id == "{RSA@HIA_CRAPT}").Bazooga = newKey.GetKeyBlob();
                config.SaveConfigData();

                new DialogScript()
                    .On<FormEbicsContract1>(form => DialogScript.Click(form, "buttonSendHpb"))
                    .OnMessage(text => Assert.Contains("Invalid EncryptionPubKeyDigest", text))
                    .On<FormEbicsContract1>(form => form.Close())
                    .Run(() => ContractDialogTests.StartNorviVo(bank.Folder, "1", bank.Db, bank.Ftx, bank.Log), TimeLimit);

                config = bank.LoadContract();
                config.GetContractParameters(null, out _, out _, out _, out _, out _, out _, out _, out _, out int state, out _, out _);
                Assert.Equal(3, state);
                Assert.Empty(config.dataSetClientConfig.DataTablePartnerKeys);
            }
        }

        [Fact]
        public void TheBankRefusesBadOrderSignaturesAndUnknownSubscribers()
        {
            using (var bank = new Bank())
            {
                bank.SendIniAndHia();
                bank.FetchAndAcceptBankKeys();
                // Orders signed with a key the bank did not get by INI fail its signature check.
                ClassClientConfiguration config = bank.LoadContract();
                var newKey = new ClassKeyHandling();
                newKey.CreateRsaKeys();
                config.dataSetClientConfig.DataTableMyKeys.Single(k => k.Id == "{RSA@INI}").Bazooga = newKey.GetKeyBlob();
                config.SaveConfigData();
                string payment = Path.Combine(bank.Folder, "payment.xml");
                File.WriteAllText(payment, "<Document/>");
                ContractDialogTests.StartNorviVo(bank.Folder, "130", bank.Db, bank.Ftx, bank.Log, payment);
                Assert.False(Directory.Exists(Path.Combine(bank.Folder, "bank", "upload")));

                // A user the bank does not know.
                config.SaveDataTableInstitute("98", "http", "localhost", "EBICS.aspx", bank.Server.Port, "CSEBICS", "PARTNER1", "USER9", "EBICS Testbank", "Zuerich", "H004");
                ContractDialogTests.StartNorviVo(bank.Folder, "200", bank.Db, bank.Ftx, bank.Log, "statement.sta");
                // A job that ends in an exception (job 100 reads its missing file) is recorded with its text.
                ContractDialogTests.StartNorviVo(bank.Folder, "100", bank.Db, bank.Ftx, bank.Log, "missing.dta");

                string[] results = File.ReadAllLines(Path.Combine(bank.Folder, "Renvonor.txt")).Where(l => l.StartsWith("JobResult\t7\t9\t")).ToArray();
                Assert.Contains("091301 EBICS_SIGNATURE_VERIFICATION_FAILED", results[0]);
                Assert.Contains("(Code: 091003)", results[1]);
                Assert.Contains("missing.dta", results[2]);
            }
        }

        /// <summary>
        /// The bank stand-in with subscriber PARTNER1/USER1, and NorviVo's folders with a contract
        /// for it (bank 98, its port) in state 0.
        /// </summary>
        private sealed class Bank : IDisposable
        {
            public readonly string Folder, Ftx, Log, Db;
            public readonly EbicsBankServer Server;

            public Bank()
            {
                this.Folder = ContractDialogTests.NewFolder(out this.Ftx, out this.Log);
                this.Server = new EbicsBankServer(Path.Combine(this.Folder, "bank"), "CSEBICS");
                this.Server.AddSubscriber("PARTNER1", "USER1");
                this.Server.Start();
                this.Db = Directory.CreateDirectory(Path.Combine(this.Folder, "98")).FullName;
                ContractDialogTests.CreateContract(this.Db, 0, this.Server.Port);
            }

            public ClassClientConfiguration LoadContract()
            {
                var config = new ClassClientConfiguration(Path.Combine(this.Db, "SELLAZA.Ebics.001"));
                config.LoadConfigData();
                return config;
            }

            /// <summary>
            /// INI and HIA from the contract dialog; then the user sends the key letter to the bank
            /// (state 3).
            /// </summary>
            public void SendIniAndHia()
            {
                new DialogScript()
                    .On<FormEbicsContract1>(form => DialogScript.Click(form, "buttonSendIniMsg"))
                    .OnMessage(text => Assert.Contains("erfolgreich", text))
                    .On<FormEbicsContract1>(form => DialogScript.Click(form, "buttonSendHiaMsg"))
                    .OnMessage(text => Assert.Contains("Return-Code: 000000", text))
                    .On<FormEbicsContract1>(form =>
                    {
                        Assert.True(DialogScript.Field<Button>(form, "buttonCreateKeyFileLetter").Enabled);
                        form.Close();
                    })
                    .Run(() => ContractDialogTests.StartNorviVo(this.Folder, "1", this.Db, this.Ftx, this.Log), TimeLimit);
                int state = 3;
                this.LoadContract().SaveInitstate(ref state);
            }

            /// <summary>
            /// HPB from the contract dialog, then the bank's keys compared with its letter and accepted.
            /// </summary>
            public void FetchAndAcceptBankKeys()
            {
                new DialogScript()
                    .On<FormEbicsContract1>(form => DialogScript.Click(form, "buttonSendHpb"))
                    .OnMessage(text => Assert.Contains("Die Übermittlung war erfolgreich.", text))
                    .On<FormEbicsContract1>(form => DialogScript.Click(form, "buttonShowBankkeys"))
                    .On<FormBankKeys>(bankKeys =>
                    {
                        string keys = DialogScript.Field<TextBox>(bankKeys, "textBoxKeys").Text;
                        Assert.Contains(this.Server.AuthKeyHash, keys);
                        Assert.Contains(this.Server.EncryptionKeyHash, keys);
                        DialogScript.Click(bankKeys, "buttonAcceptKeys");
                    })
                    .On<FormEbicsContract1>(form => form.Close())
                    .Run(() => ContractDialogTests.StartNorviVo(this.Folder, "1", this.Db, this.Ftx, this.Log), TimeLimit);
            }

            public void Dispose()
            {
                this.Server.Dispose();
            }
        }
    }
}

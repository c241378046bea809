using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Banks.StandIn;
using Sellaza.Epayment.Common.Database;
using Sellaza.Epayment.Ftx.Data;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.Service.ProcessLogic;
using Xunit;
using ZalviRia;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    /// <summary>
    /// A bank's batch as the FTX service runs it, against the bank's stand-in (stubs/Banks) on
    /// 127.0.0.1: the store of this assembly's configuration with the sample partners, a contract
    /// of the bank, isclnt.config.txt beside the program pointing the job at the stand-in, the
    /// stand-in's certificate in Mono's store, ExecuteBatch on FtxCommService and, as a second
    /// caller, the answers to the batch's user input.
    /// </summary>
    public sealed class BankBatch : IDisposable
    {
        public const string Store = "Data Source=ftx020-tests.db";
        public readonly string Seed = Path.Combine(Path.GetTempPath(), "bank-" + Guid.NewGuid().ToString("N"));
        public readonly BankServer Bank;

        // Mono's System.Web, once it reads its own configuration, replaces the configuration system
        // of the domain; that one reads the test host's configuration, not this assembly's.
        private static readonly FieldInfo ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly object ClientConfig = ConfigSystem.GetValue(null);

        /// <summary>Puts this assembly's configuration back where Mono's System.Web replaced it.</summary>
        private static void KeepConfiguration()
        {
            ConfigSystem.SetValue(null, ClientConfig);
        }

        static BankBatch()
        {
            // The jobs' first use of System.Web (HttpUtility, as the Alsaria login encodes its form)
            // would replace it in the middle of a batch: it happens here, before any batch. Only a
            // text with a character to encode reads System.Web's configuration.
            System.Web.HttpUtility.UrlEncode("&", System.Text.Encoding.GetEncoding("ISO-8859-1"));
            KeepConfiguration();
            using (var ctx = new FtxDbContext(Store, new UserInfoContent(), null))
            {
                ctx.Execute(File.ReadAllText("sample-partners.sql"));
            }
        }

        public BankBatch(Func<string, BankServer> create, int port = 0)
        {
            Directory.CreateDirectory(Seed);
            Bank = create(Seed);
            // One certificate for all runs, trusted once for this user in Mono's (BTLS) store.
            Bank.CertificateFolder = Path.Combine(Path.GetTempPath(), "banks-standin-certificate");
            Bank.Start(port);
            if (Bank.Tls)
            {
                Trust(Bank.CertificateFile);
            }
        }

        /// <summary>Puts a certificate into the user's trusted roots of Mono (named by its subject hash, as OpenSSL looks them up).</summary>
        private static void Trust(string certificate)
        {
            var pem = File.ReadAllText(certificate);
            var store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(store);
            var hash = BankServer.OpenSsl("x509 -noout -subject_hash -in \"" + certificate + "\"").Trim();
            var n = 0;
            for (; File.Exists(Path.Combine(store, hash + "." + n)); n++)
            {
                if (File.ReadAllText(Path.Combine(store, hash + "." + n)).Contains(pem.Trim()))
                {
                    return;
                }
            }
            File.WriteAllText(Path.Combine(store, hash + "." + n), pem);
        }

        /// <summary>The checkout's root folder, where Program.sln is.</summary>
        public static readonly string Repository = FindRepository();

        private static string FindRepository()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Program.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }

        /// <summary>The stand-in of a bank seeded with its sample data, stubs/Banks/data/&lt;name&gt;.</summary>
        public static BankBatch WithData(string name, Func<string, BankServer> create)
        {
            return new BankBatch(seed =>
            {
                var from = Path.Combine(Repository, "stubs", "Banks", "data", name);
                foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                {
                    var to = Path.Combine(seed, file.Substring(from.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(file, to);
                }
                return create(seed);
            });
        }

        /// <summary>Writes a file of the stand-in's seed folder.</summary>
        public void SeedFile(string name, string content)
        {
            var path = Path.Combine(Seed, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        /// <summary>Sets a value of isclnt.config.txt beside the program, where the jobs read it.</summary>
        public static void Config(string section, string key, string value)
        {
            new ZalviRiaManager().ConfigManager.WriteProfileValue(section, key, value, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "isclnt.config.txt"));
        }

        /// <summary>A new contract of the partner with its protocol part's values (replacing one of the same number).</summary>
        public static async Task<ContractDetailDTO> NewContract(string partner, ContractTypeDTO type, AuthModeDTO mode, string number, Action<ContractBaseDTO> values)
        {
            var admin = new FtxAdminService();
            var contract = await admin.CreateContract(partner, type, mode);
            contract.Number = number;
            await admin.SaveContract(contract, true);
            var part = ContractParts.Create(contract);
            values(part);
            await new FtxIntraService().SaveContract(part);
            return contract;
        }

        /// <summary>A file of the FTX file store, to be sent by a batch item.</summary>
        public static async Task<Guid> StoreFile(ContractDetailDTO contract, string name, string content)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(content);
            return await new FtxIntraService().StartUploadFile(contract.Id, Guid.Empty, name, null, name, null, Path.GetExtension(name).TrimStart('.'), false, bytes, bytes.Length);
        }

        /// <summary>
        /// Runs the items as a batch of the contract (ExecuteBatch) and waits until its Worker has
        /// ended, answering each question of the batch (user input) with answer.
        /// </summary>
        public static async Task<BatchLogDTO> Run(ContractDetailDTO contract, Func<MetaXchangeDTO, MetaXchangeDTO> answer, params BatchLogItemDTO[] items)
        {
            var comm = new FtxCommService();
            var batchId = await comm.ExecuteBatch(contract.Id, null, false, items.ToList());
            var worker = FtxCommImpl.Workers[batchId];
            var started = DateTime.Now;
            while (!worker.IsCompleted)
            {
                Assert.True(DateTime.Now - started < TimeSpan.FromMinutes(3), "The batch has not ended.");
                var question = await comm.GetUserInput(batchId);
                if (question != null)
                {
                    await comm.SaveUserInput(batchId, answer(question));
                }
                await Task.WhenAny(worker, Task.Delay(200));
            }
            return await comm.GetBatchLogById(batchId);
        }

        /// <summary>The items of a batch, in their order.</summary>
        public static async Task<List<BatchLogItemDTO>> Items(BatchLogDTO batch)
        {
            return (await new FtxCommService().GetBatchLogItemListByBatchLog(batch.Id)).List.OrderBy(i => i.Sequence).ToList();
        }

        /// <summary>The files the job stored for an item (the file store's files whose parent it is), oldest first.</summary>
        public static List<Guid> Files(BatchLogItemDTO item)
        {
            using (var ctx = new FtxDbContext(Store, new UserInfoContent(), null))
            {
                return ctx.Query("SELECT id FROM file WHERE parent_id = $item ORDER BY created_at", r => r.Id("id"), "$item", item.Id);
            }
        }

        /// <summary>The content of a file of the FTX file store.</summary>
        public static async Task<string> Content(Guid fileId)
        {
            return File.ReadAllText(await new FtxIntraService().GetFilePath(fileId));
        }

        /// <summary>The text of the batch's log file.</summary>
        public static async Task<string> Log(BatchLogDTO batch)
        {
            return await Content((await new FtxIntraService().GetBatchLogById(batch.Id)).LogId);
        }

        public void Dispose()
        {
            // The store's file may be made anew by another test: no connection stays open on it.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Bank.Dispose();
            try { Directory.Delete(Seed, true); } catch (IOException) { }
        }
    }
}

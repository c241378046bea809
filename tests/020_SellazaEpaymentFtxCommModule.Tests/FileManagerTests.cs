/*
 * Checks how FileManager creates, fills and picks files through the intra service, with
 * FtxIntraFake playing the file store. The constructor registers the store operations.
 * CreateEmptyFile returns a new id and keeps its arguments in _created, GetFilePath maps an id to
 * a file named store-<id> in the test folder, and UpdateFile and SaveBatchLogItem do nothing. The
 * tests then read the written file and the stored arguments to see which name and format
 * FileManager chose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Xunit;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    public class FileManagerTests : IDisposable
    {
        private readonly TestFolder _folder = new TestFolder();
        private readonly FtxIntraFake _intra = new FtxIntraFake();
        /// <summary>
        /// Arguments of each CreateEmptyFile call, keyed by the id it returned. Positions 2 and 6
        /// hold the file name and the format, as the assertions read them.
        /// </summary>
        private readonly Dictionary<Guid, object[]> _created = new Dictionary<Guid, object[]>();
        private readonly FileManager _files;

        public FileManagerTests()
        {
            // The FTX store's part: a file record per CreateEmptyFile, stored under its id.
            _intra.On("CreateEmptyFile", a => { var id = Guid.NewGuid(); _created[id] = a; return FtxIntraFake.Done(id); });
            _intra.On("GetFilePath", a => FtxIntraFake.Done(_folder.PathOf("store-" + a[0])));
            _intra.On("UpdateFile", a => FtxIntraFake.Done());
            _intra.On("SaveBatchLogItem", a => FtxIntraFake.Done());
            // Any operation the fake has no answer for throws NotImplementedException when
            // FileManager calls it.
            _files = new FileManager(_folder.Platform, _intra.Service, _folder.Log, LogType.LogByBatchLogId);
        }

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public async Task ReceivedContentIsWrittenToTheStoredFileAndListedOnTheItem()
        {
            var item = new BatchLogItemDTO { Id = Guid.NewGuid(), FileIds = new List<Guid>() };
            var contract = new ContractDetailDTO { Id = Guid.NewGuid() };

            // Expected: the record is created, the content is written to the path GetFilePath
            // returns, the new id is added to FileIds, and the call reports true.
            Assert.True(await _files.AddFile2BatchLogItem(item, contract, "MT940.txt", ":20:STMT", "940"));

            var id = item.FileIds.Single();
            Assert.Equal(":20:STMT", File.ReadAllText(_folder.PathOf("store-" + id)));
            Assert.Equal(new object[] { contract.Id, item.Id, "MT940.txt", "recData", "MT940.txt", "recData", "940" }, _created[id]);
            var order = _intra.Calls.Select(c => c.Key).ToList();
            // UpdateFile has to be called before SaveBatchLogItem.
            Assert.True(order.IndexOf("UpdateFile") < order.IndexOf("SaveBatchLogItem"));
        }

        [Fact]
        public async Task DownloadedFilesAreNamedBySessionAndContractType()
        {
            var item = new BatchLogItemDTO { Id = Guid.NewGuid(), Type = SessionTypeDTO.InMt940 };
            var contract = new ContractDetailDTO { Id = Guid.NewGuid(), Type = ContractTypeDTO.Avaloq };

            // Downloaded content gets a created record whose FullFilePath is the store path of the
            // new id.
            var mt940 = await _files.CreateFile4DownloadedContentTask(contract, item);
            Assert.Equal(_folder.PathOf("store-" + mt940.FileId), mt940.FullFilePath);
            Assert.Equal(new object[] { "MT940.txt", "940" }, new[] { _created[mt940.FileId][2], _created[mt940.FileId][6] });

            item.Type = SessionTypeDTO.InEDoc;
            var edoc = await _files.CreateFile4DownloadedContentTask(contract, item);
            // For EDoc the format depends on the contract type; with this contract type it is
            // AQ.PDF.
            Assert.Equal(new object[] { "Content.pdf", "AQ.PDF" }, new[] { _created[edoc.FileId][2], _created[edoc.FileId][6] });

            // Other types get a generic name; an EDoc of a contract type without an extension is refused.
            item.Type = SessionTypeDTO.OutDta;
            var other = await _files.CreateFile4DownloadedContentTask(contract, item);
            // Session types without a special rule get the fixed name and TXT format expected
            // here.
            Assert.Equal(new object[] { "Receive.Session.100.Txt", "TXT" }, new[] { _created[other.FileId][2], _created[other.FileId][6] });
            item.Type = SessionTypeDTO.InEDoc;
            contract.Type = ContractTypeDTO.Ebics;
            // With a contract type that has no EDoc extension, the call throws
            // ArgumentNullException instead of returning a file.
            await Assert.ThrowsAsync<ArgumentNullException>(() => _files.CreateFile4DownloadedContentTask(contract, item));
        }

        [Fact]
        public async Task TheFileToSendIsPickedByItsFormat()
        {
            var files = new Dictionary<Guid, FileInfoDTO>
            {
                { Guid.NewGuid(), new FileInfoDTO { Format = ".xml", OriginalFileSize = 3 } },
                { Guid.NewGuid(), new FileInfoDTO { Format = "dta", OriginalFileSize = 3 } },
            };
            _intra.On("GetFileInfo", a => FtxIntraFake.Done(files[(Guid)a[0]]));
            // The content is the first three characters of the stored format, so the bytes show
            // which file was picked: ".xml" yields ".xm" and "dta" yields "dta".
            _intra.On("DownloadFile", a => FtxIntraFake.Done(Encoding.ASCII.GetBytes(files[(Guid)a[0]].Format.Substring(0, 3))));
            var item = new BatchLogItemDTO { FileIds = files.Keys.ToList() };

            // Picking DTA passes over the ".xml" entry and takes the "dta" one, which is the last
            // key added.
            var dta = await _files.DownloadFileFromIntraServiceTask(item, FileExtension.DTA);
            Assert.Equal(files.Keys.Last(), dta.FileId);
            Assert.Equal("dta", Encoding.ASCII.GetString(dta.ContentBytes));
            // No file has the P001 format, and the second item has no file ids, so both calls
            // return null rather than throwing.
            Assert.Null(await _files.DownloadFileFromIntraServiceTask(item, FileExtension.P001));
            Assert.Null(await _files.DownloadFileFromIntraServiceTask(new BatchLogItemDTO { FileIds = new List<Guid>() }, FileExtension.DTA));
        }
    }
}

using Intel.OBRORIO.DAL;
using Intel.OBRORIO.DAL.DTO;
using Intel.OBRORIO.DTO;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Xunit;

namespace OBRORIO.Tests
{
    [Collection("api"), Trait("Category", "Database")]
    public class LibraryServiceTests : IDisposable
    {
        private const string Ama = "233241234567", Kofi = "233201112222";
        private readonly ApiServer _server;
        private readonly ServicesHost _host = new ServicesHost();

        public LibraryServiceTests(ApiServer server)
        {
            _server = server;
            // Every test starts with Ama logged in.
            _host.Login("0241234567", "ama-pass1");
        }

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Fetches the library from the server and requires exactly one item with that id.
        /// </summary>
        private ItemDto Synced(long id) => _host.GetLibrary(true).Single(i => i.Id == id);

        /// <summary>
        /// Records a download. The thumbnail is "thumbs/{id}.png" and the name is the file name of
        /// the path.
        /// </summary>
        private ItemDto Download(ItemDto item, string relativePath, string msisdn = Ama) =>
            _host.Library.AddDownload(new ItemDto { Id = item.Id, Msisdn = msisdn, Url = relativePath, Image = "thumbs/" + item.Id + ".png", Name = Path.GetFileName(relativePath) });

        /// <summary>
        /// Writes a placeholder file under the content folder, so DeleteDownload has a real file or
        /// folder to remove.
        /// </summary>
        private string Content(string relativePath)
        {
            var path = Path.Combine(ApplicationGlobals.GetContentFolder(), relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "content");
            return path;
        }

        [Fact]
        public void GetLibraryFromTheServerStoresItemsWithClaimCodeAndAgeRangeAndLocalReadsThemOffline()
        {
            var items = _host.GetLibrary(true);
            Assert.Equal(3, items.Count);
            var pdf = items.Single(i => i.Id == 101);
            // The claim code and msisdn are added to the url, with the "+" escaped as %2b.
            Assert.EndsWith("/files/basic-maths.pdf?claimCode=CLM-101-AMA&msisdn=%2b" + Ama, pdf.Url);
            Assert.Equal((6L, 12L), (pdf.Minage, pdf.Maxage));
            Assert.Equal(3L, items.Single(i => i.Id == 102).Minage);
            Assert.Equal("Books", pdf.Genre);
            Assert.Equal("DOWNLOAD", pdf.BtnName);

            Download(items.Single(i => i.Id == 103), "science/index.html");
            _server.Stop();
            try
            {
                // With the server down, the local rows are used. The downloaded item 103 comes
                // first, carrying its local path and thumbnail.
                var local = _host.GetLibrary(true);
                Assert.Equal(3, local.Count);
                Assert.Equal(103, local[0].Id);
                Assert.True(local[0].File);
                Assert.Equal("science/index.html", local[0].Url);
                Assert.Equal("thumbs/103.png", local[0].Thumbnail);
                Assert.Equal(local.Select(i => i.Id), _host.GetLibrary(false).Select(i => i.Id));
            }
            finally
            {
                _server.Start();
            }
        }

        [Fact]
        public void CanDownloadAllowsACountAtTheLimitAndRefusesPastIt()
        {
            var url = Synced(103).Url;
            var api = new ZentarioAPI();
            // Counting starts from the server's own tally, because earlier tests on the shared
            // server may already have downloaded 103. With limit L, L downloads are still allowed
            // and L+1 are refused.
            var count = api.CheckUserDownloadsCount(new CheckUserDownloadRequest { msisdn = Ama, itemId = "103", client_id = ApplicationGlobals.ClientId }).downloadCount;
            for (; count < ApplicationGlobals.DownloadLimit; count++) _host.Library.DownloadItem(url);
            Assert.True(_host.Library.CanDownload(103));
            _host.Library.DownloadItem(url);
            Assert.False(_host.Library.CanDownload(103));
        }

        [Fact]
        public void DownloadItemFetchesTheFileBothWays()
        {
            var pdf = _host.Library.DownloadItem(Synced(101).Url);
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
            byte[] wav = null;
            // The outer Wait collects progress and the inner one collects the bytes. Progress must
            // end at 100.
            var progress = ServicesHost.Wait<int>(onProgress =>
                wav = ServicesHost.Wait<ServiceResult<byte[]>>(cb => _host.Library.DownloadItemAsync(cb, Synced(102).Url, onProgress)).Object);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
            Assert.Equal(100, progress);
        }

        [Fact]
        public void AddDownloadNeedsALibraryItemAndKeepsTheFirstRecord()
        {
            // Id 999 is not in the library, so nothing is added.
            Assert.Null(_host.Library.AddDownload(new ItemDto { Id = 999, Msisdn = Ama, Url = "x/y.pdf" }));
            var first = Download(Synced(101), "maths/basic-maths.pdf");
            Assert.Equal(("VIEW", true, "maths/basic-maths.pdf"), (first.BtnName, first.File, first.Url));
            // A second add for the same item keeps the first path.
            var again = Download(Synced(101), "other/place.pdf");
            Assert.Equal("maths/basic-maths.pdf", again.Url);
        }

        [Fact]
        public void ExistingDownloadPrefersTheUsersOwnRowThenAnotherUsersFile()
        {
            Download(Synced(101), "maths/basic-maths.pdf");
            Assert.Null(_host.Library.ExistingDownload(102, Ama));
            Assert.Equal("maths/basic-maths.pdf", _host.Library.ExistingDownload(101, Ama).Url);
            // Kofi has no row of his own and gets Ama's file path under his own msisdn.
            var shared = _host.Library.ExistingDownload(101, Kofi);
            Assert.Equal((Kofi, "maths/basic-maths.pdf"), (shared.Msisdn, shared.Url));
        }

        [Fact]
        public void DeleteDownloadRemovesTheFileOrFolderOnlyWithTheLastReference()
        {
            var file = Content("song.wav");
            Download(Synced(102), "song.wav");
            Assert.True(_host.Library.DeleteDownload(102, Ama));
            Assert.False(File.Exists(file));
            Assert.Null(_host.Library.ExistingDownload(102, Ama));

            var folderFile = Content("maths/basic-maths.pdf");
            Download(Synced(101), "maths/basic-maths.pdf");
            // Kofi logs in so Synced can read item 101 from his library.
            _host.Login("(233201112222)", "kofi-pass1");
            Download(Synced(101), "maths/basic-maths.pdf", Kofi);
            Assert.True(_host.Library.DeleteDownload(101, Kofi));
            // The file stays while Ama's row still refers to it. Her delete removes the whole
            // "maths" folder.
            Assert.True(File.Exists(folderFile));
            Assert.True(_host.Library.DeleteDownload(101, Ama));
            Assert.False(Directory.Exists(Path.GetDirectoryName(folderFile)));
            // No row is left to delete.
            Assert.False(_host.Library.DeleteDownload(101, Ama));
        }

        [Fact]
        public void CachedImagesAreCommittedWhenThePendingWritesReachZero()
        {
            _host.GetLibrary(true);
            var library = _host.Library;
            object Thumb(long id) => _host.Query("SELECT Thumbnail FROM Library WHERE Id = @p0 AND Msisdn = @p1", id, Ama);
            // Images are committed only when the pending count reaches zero. The first store
            // leaves the column unset, and the second writes both.
            library.SetPendingWrites(2);
            library.StoreCachedImage(101, "thumbs/101.png");
            Assert.Equal(DBNull.Value, Thumb(101));
            library.StoreCachedImage(102, "thumbs/102.png");
            Assert.Equal("thumbs/101.png", Thumb(101));

            // The list form commits without a pending count.
            library.StoreCachedImages(new List<ItemDto> { new ItemDto { Id = 103, Thumbnail = "thumbs/103.png" } });
            Assert.Equal("thumbs/103.png", Thumb(103));
        }
    }
}

/*
 * Runs Updater against a live FeedServer and a fresh client folder in each test. The tests cover
 * manifest reading and the move to the mirror, quick and full file checks, rejection of a download
 * with the wrong hash, the self-update rename and version comparison. Each test builds the files
 * it needs through the feed, calls one Updater method, then checks the client folder, the paths
 * the feed logged and the reported progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DravaVia.Launcher.Core;
using Xunit;

namespace DravaVia.Launcher.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// New per test, since xUnit creates a class instance for each one; Dispose closes its
        /// listener.
        /// </summary>
        private readonly FeedServer feed = new FeedServer();
        private readonly string client = TempDir.Create();
        private readonly List<UpdateProgress> reports = new List<UpdateProgress>();

        public void Dispose()
        {
            feed.Dispose();
        }

        [Fact]
        public async Task ManifestIsReadFromTheBase()
        {
            feed.WriteManifest(new Manifest { Version = "202612011200", Server = new ServerInfo { Ip = "127.0.0.1", Port = 44405 } });
            // The mirror is a closed port, so the manifest can only come from the base and BaseUrl
            // must stay on it.
            var updater = new Updater(feed.Url, client, FeedServer.ClosedUrl());

            var manifest = await updater.GetManifestAsync(CancellationToken.None);

            Assert.Equal("202612011200", manifest.Version);
            Assert.Equal(44405, manifest.Server.Port);
            Assert.Equal(feed.Url, updater.BaseUrl);
        }

        [Fact]
        public async Task UnreachableBaseMovesToTheMirror()
        {
            feed.WriteManifest(new Manifest { Version = "202612011200" });
            feed.Add("status.json", "{\"online\": true, \"players\": 7}");
            var updater = new Updater(FeedServer.ClosedUrl(), client, feed.Url);

            Assert.Equal("202612011200", (await updater.GetManifestAsync(CancellationToken.None)).Version);
            Assert.Equal(feed.Url, updater.BaseUrl);
            // Status comes from the mirror only because BaseUrl stayed switched after the manifest
            // call.
            Assert.Equal(7, (await updater.GetStatusAsync(CancellationToken.None)).Players);
        }

        [Fact]
        public async Task HttpErrorFromTheBaseDoesNotMoveToTheMirror()
        {
            // The main feed has no manifest, so it answers 404.
            using (var mirror = new FeedServer())
            {
                mirror.WriteManifest(new Manifest { Version = "202612011200" });
                var updater = new Updater(feed.Url, client, mirror.Url);

                await Assert.ThrowsAsync<HttpRequestException>(() => updater.GetManifestAsync(CancellationToken.None));
                Assert.Equal(feed.Url, updater.BaseUrl);
                // An empty log on the mirror shows no retry was attempted.
                Assert.Empty(mirror.Requests);
            }
        }

        [Fact]
        public async Task QuickUpdateFetchesMissingAndResizedFilesOnly()
        {
            // Main.exe is missing, the local items.bmd is longer than the served one, and ok.txt
            // matches in size, so only the first two need fetching.
            var files = new List<FileEntry> { feed.Add("files/Main.exe", "game"), feed.Add("files/Data/Local/items.bmd", "items v2"), feed.Add("files/ok.txt", "good") };
            Directory.CreateDirectory(Path.Combine(client, "Data", "Local"));
            File.WriteAllText(Path.Combine(client, "Data", "Local", "items.bmd"), "items v1 longer");
            File.WriteAllText(Path.Combine(client, "ok.txt"), "good");

            await new Updater(feed.Url, client, feed.Url).UpdateFilesAsync(new Manifest { Files = files }, false, new Collect(reports), CancellationToken.None);

            Assert.Equal("game", File.ReadAllText(Path.Combine(client, "Main.exe")));
            Assert.Equal("items v2", File.ReadAllText(Path.Combine(client, "Data", "Local", "items.bmd")));
            // Order follows the manifest, and the scan itself requests nothing.
            Assert.Equal(new[] { "files/Main.exe", "files/Data/Local/items.bmd" }, feed.Requests.ToArray());
            Assert.All(reports, r => Assert.False(string.IsNullOrEmpty(r.Message)));
            // The last report comes from the final download chunk, whose overall fraction reaches
            // 1.
            Assert.Equal(1, reports.Last().TotalFraction);
            Assert.Equal(UpdatePhase.Downloading, reports.Last().Phase);
        }

        [Fact]
        public async Task FullCheckRefetchesSameSizeCorruptedFile()
        {
            var files = new List<FileEntry> { feed.Add("files/Main.exe", "game") };
            // Same length as the served content but different bytes, so only the hash can tell
            // them apart.
            File.WriteAllText(Path.Combine(client, "Main.exe"), "GAME");
            var updater = new Updater(feed.Url, client, feed.Url);

            // Quick check: the sizes match, so the corrupted file is kept.
            await updater.UpdateFilesAsync(new Manifest { Files = files }, false, null, CancellationToken.None);
            Assert.Equal("GAME", File.ReadAllText(Path.Combine(client, "Main.exe")));

            await updater.UpdateFilesAsync(new Manifest { Files = files }, true, null, CancellationToken.None);
            Assert.Equal("game", File.ReadAllText(Path.Combine(client, "Main.exe")));
        }

        [Fact]
        public async Task DownloadWithWrongHashThrowsAndKeepsTheOldFile()
        {
            var entry = feed.Add("files/Main.exe", "game");
            // The entry's hash belongs to other content, so the served bytes fail verification.
            entry.Hash = FeedServer.Sha256("gamE");
            File.WriteAllText(Path.Combine(client, "Main.exe"), "old game");

            var error = await Assert.ThrowsAsync<IOException>(() => new Updater(feed.Url, client, feed.Url)
                .UpdateFilesAsync(new Manifest { Files = new List<FileEntry> { entry } }, false, null, CancellationToken.None));

            Assert.Contains("Main.exe", error.Message);
            Assert.Equal("old game", File.ReadAllText(Path.Combine(client, "Main.exe")));
            // The rejected download is removed and the old file is never replaced.
            Assert.False(File.Exists(Path.Combine(client, "Main.exe.part")));
        }

        [Fact]
        public async Task SelfUpdateLeavesTheOldExeBesideTheNewOne()
        {
            var served = feed.Add("launcher.exe", "launcher v2");
            var exe = Path.Combine(client, "DravaViaLauncher.exe");
            File.WriteAllText(exe, "launcher v1");

            // Size and hash come from the served file, so the download passes verification.
            await new Updater(feed.Url, client, feed.Url).UpdateSelfAsync(
                new LauncherInfo { Version = "1.0.1", Size = served.Size, Hash = served.Hash }, exe, null, CancellationToken.None);

            Assert.Equal("launcher v2", File.ReadAllText(exe));
            Assert.Equal("launcher v1", File.ReadAllText(exe + ".old"));
            Assert.False(File.Exists(exe + ".new"));
        }

        [Fact]
        public void IsNewerOnlyForAGreaterParsableVersion()
        {
            var current = new Version(1, 0, 0);
            Assert.True(Updater.IsNewer(new LauncherInfo { Version = "1.0.1" }, current));
            Assert.False(Updater.IsNewer(new LauncherInfo { Version = "1.0.0" }, current));
            // Unparsable versions and a null launcher both count as not newer.
            Assert.False(Updater.IsNewer(new LauncherInfo { Version = "v2" }, current));
            Assert.False(Updater.IsNewer(null, current));
        }

        /// <summary>
        /// Keeps every report in order, on the reporting thread.
        /// </summary>
        private sealed class Collect : IProgress<UpdateProgress>
        {
            private readonly List<UpdateProgress> list;
            public Collect(List<UpdateProgress> list) { this.list = list; }
            public void Report(UpdateProgress value) { list.Add(value); }
        }
    }
}

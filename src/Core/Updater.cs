/*
 * Fetches an update feed over HTTP and brings a local client folder and the running launcher into
 * line with it. GetManifestAsync reads manifest.json, and if the base host cannot be reached it
 * switches BaseUrl to the mirror, so every later request from the same instance goes there too,
 * including status, file and launcher downloads. UpdateFilesAsync first scans the manifest's files
 * on a worker thread to find missing or mismatched ones. It then downloads each of them through
 * DownloadAsync, which streams to a temporary file and rejects it unless its size and SHA-256
 * match. Progress is reported as UpdateProgress values carrying a phase, a message, and per-file
 * and overall fractions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace DravaVia.Launcher.Core
{
    /// <summary>
    /// Stage a progress report belongs to: the file scan, the file downloads, or the launcher's own
    /// replacement.
    /// </summary>
    public enum UpdatePhase
    {
        Checking,
        Downloading,
        SelfUpdate
    }

    /// <summary>
    /// Reads the update feed and brings the client's files and the launcher itself up to date.
    /// Every URL is relative to BaseUrl, which moves to the mirror when the host cannot be reached.
    /// </summary>
    public sealed class Updater
    {
        /// <summary>
        /// One client is shared by every instance and call. Its 30-second timeout surfaces as a
        /// TaskCanceledException, which GetManifestAsync treats as an unreachable host when the
        /// caller's token was not cancelled.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string clientDirectory;
        private readonly string fallbackBaseUrl;

        public Updater(string baseUrl, string clientDirectory, string fallbackBaseUrl)
        {
            BaseUrl = baseUrl;
            this.clientDirectory = clientDirectory;
            this.fallbackBaseUrl = fallbackBaseUrl;
        }

        /// <summary>
        /// Starts as the configured base and changes only in GetManifestAsync, once, to the mirror;
        /// Url resolves every request against its current value.
        /// </summary>
        public string BaseUrl { get; private set; }

        /// <summary>
        /// Only a connection that fails or times out moves to the mirror; an HTTP error status or
        /// bad JSON is thrown as it is.
        /// </summary>
        public async Task<Manifest> GetManifestAsync(CancellationToken ct)
        {
            HttpResponseMessage response;
            // The filter lets the caller's own cancellation and any other exception through. Once
            // BaseUrl already equals the mirror it no longer matches, so there is at most one
            // retry and a failed mirror request propagates.
            try { response = await Http.GetAsync(Url("manifest.json"), ct).ConfigureAwait(false); }
            catch (Exception ex) when ((ex is HttpRequestException || ex is TaskCanceledException && !ct.IsCancellationRequested)
                                       && BaseUrl != fallbackBaseUrl)
            {
                // Switched before the retry so Url builds the mirror address, and left switched so
                // later calls keep using the mirror.
                BaseUrl = fallbackBaseUrl;
                response = await Http.GetAsync(Url("manifest.json"), ct).ConfigureAwait(false);
            }
            // Runs outside the try, so a non-success status from either host throws
            // HttpRequestException from ReadAsync without touching BaseUrl.
            return await ReadAsync<Manifest>(response).ConfigureAwait(false);
        }

        public async Task<ServerStatus> GetStatusAsync(CancellationToken ct)
        {
            // Uses whatever BaseUrl is current, so after a move to the mirror the status comes
            // from there; no fallback is tried here.
            return await ReadAsync<ServerStatus>(await Http.GetAsync(Url("status.json"), ct).ConfigureAwait(false)).ConfigureAwait(false);
        }

        public static bool IsNewer(LauncherInfo launcher, Version current)
        {
            Version offered;
            // A null launcher or a version string Version cannot parse, such as "v2", gives false.
            // "1.0.1" against 1.0.0 gives true, and an equal version gives false.
            return Version.TryParse(launcher?.Version, out offered) && offered > current;
        }

        /// <summary>
        /// A quick check compares sizes only; fullCheck also compares each file's SHA-256.
        /// </summary>
        public async Task UpdateFilesAsync(Manifest manifest, bool fullCheck, IProgress<UpdateProgress> progress, CancellationToken ct)
        {
            // A manifest without a file list is treated as empty, so there are no reports and no
            // downloads.
            var files = manifest.Files ?? new List<FileEntry>();
            // Off the caller's thread, so hashing does not block the window and every report is
            // posted before the caller resumes.
            var pending = await Task.Run(() =>
            {
                var stale = new List<FileEntry>();
                for (int i = 0; i < files.Count; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    // TotalFraction here counts files checked, not bytes: with 3 files it goes
                    // 1/3, 2/3, 1.
                    progress?.Report(new UpdateProgress
                    {
                        Phase = UpdatePhase.Checking,
                        Message = "Verificando arquivos... (" + (i + 1) + "/" + files.Count + ")",
                        CurrentFile = files[i].Path,
                        TotalFraction = (i + 1) / (double)files.Count
                    });
                    var local = new FileInfo(LocalPath(files[i].Path));
                    // && binds tighter than ||, so the hash is computed only when fullCheck is set
                    // and the file exists with the right size. A quick check never reads file
                    // contents.
                    if (!local.Exists || local.Length != files[i].Size || fullCheck && !HashMatches(local.FullName, files[i].Hash))
                        stale.Add(files[i]);
                }
                return stale;
            }, ct).ConfigureAwait(false);

            // The byte total for the overall fraction covers only files that will be downloaded,
            // not ones already current.
            long total = pending.Sum(f => f.Size), done = 0;
            for (int i = 0; i < pending.Count; i++)
            {
                var entry = pending[i];
                var message = "Baixando arquivo " + (i + 1) + " de " + pending.Count + "...";
                // Captured per file so the progress lambda adds this file's bytes to what earlier
                // files completed. With sizes 100 and 300, reading 150 bytes of the second gives
                // FileFraction 0.5 and TotalFraction (100 + 150) / 400 = 0.625.
                var before = done;
                var target = LocalPath(entry.Path);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // Downloads beside the target as ".part". DownloadAsync deletes it and throws on a
                // bad size or hash, so the existing file is replaced only by a verified copy.
                await DownloadAsync("files/" + entry.Path, target + ".part", entry.Size, entry.Hash, read => progress?.Report(new UpdateProgress
                {
                    Phase = UpdatePhase.Downloading,
                    Message = message,
                    CurrentFile = entry.Path,
                    FileFraction = Fraction(read, entry.Size),
                    TotalFraction = Fraction(before + read, total)
                }), ct).ConfigureAwait(false);
                // File.Move does not overwrite, so the old file is removed first.
                if (File.Exists(target)) File.Delete(target);
                File.Move(target + ".part", target);
                done += entry.Size;
            }
        }

        /// <summary>
        /// The running exe cannot be overwritten, but it can be renamed: it becomes "&lt;exe&gt;.old"
        /// and the checked download takes its place.
        /// </summary>
        public async Task UpdateSelfAsync(LauncherInfo launcher, string exePath, IProgress<UpdateProgress> progress, CancellationToken ct)
        {
            var fresh = exePath + ".new";
            // The size and hash checks finish inside DownloadAsync before the running exe is
            // touched; a failed download leaves the exe as it was.
            await DownloadAsync("launcher.exe", fresh, launcher.Size, launcher.Hash, read => progress?.Report(new UpdateProgress
            {
                Phase = UpdatePhase.SelfUpdate,
                Message = "Atualizando o launcher...",
                CurrentFile = "launcher.exe",
                FileFraction = Fraction(read, launcher.Size),
                TotalFraction = Fraction(read, launcher.Size)
            }), ct).ConfigureAwait(false);
            var old = exePath + ".old";
            // A leftover .old from an earlier self-update would make the rename fail, so it is
            // cleared first.
            if (File.Exists(old)) File.Delete(old);
            File.Move(exePath, old);
            // Order matters: the running exe is renamed away before the verified copy takes its
            // name.
            File.Move(fresh, exePath);
        }

        private string Url(string relative)
        {
            // Uses standard relative resolution. A base whose path ends in a slash keeps its last
            // segment; without the slash, that segment is replaced by the relative name.
            return new Uri(new Uri(BaseUrl), relative).ToString();
        }

        private string LocalPath(string path)
        {
            // Manifest paths use '/' and are turned into the local separator under the client
            // folder, so Data/Local/items.bmd becomes Data\Local\items.bmd on Windows.
            return Path.Combine(clientDirectory, path.Replace('/', Path.DirectorySeparatorChar));
        }

        private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            // Disposes the response whether parsing succeeds or fails; a non-2xx status throws
            // HttpRequestException before the body is read.
            using (response)
            {
                response.EnsureSuccessStatusCode();
                using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    return Manifest.Parse<T>(stream);
            }
        }

        /// <summary>
        /// Writes the download to temp and deletes it again unless both its size and hash match.
        /// </summary>
        private async Task DownloadAsync(string relative, string temp, long size, string hash, Action<long> onProgress, CancellationToken ct)
        {
            // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk in
            // chunks and progress follows the bytes instead of waiting for the whole file in
            // memory.
            using (var response = await Http.GetAsync(Url(relative), HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                using (var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var target = new FileStream(temp, FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[81920];
                    long read = 0;
                    int n;
                    while ((n = await source.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, n, ct).ConfigureAwait(false);
                        read += n;
                        // Reports cumulative bytes after each chunk, on whichever thread the read
                        // resumed on.
                        onProgress(read);
                    }
                }
            }
            // Runs after both streams are closed, so the length is final and the file can be
            // reopened for hashing or deleted.
            if (new FileInfo(temp).Length != size || !HashMatches(temp, hash))
            {
                File.Delete(temp);
                throw new IOException("O arquivo " + relative + " baixado está corrompido. Tente novamente mais tarde.");
            }
        }

        private static bool HashMatches(string path, string hash)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                // BitConverter gives uppercase hex with dashes; removing them and comparing
                // case-insensitively lets a manifest list either case.
                var hex = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
                return string.Equals(hex, hash, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static double Fraction(long part, long whole)
        {
            // A zero or negative whole counts as complete, and the result is capped at 1 when more
            // bytes arrive than expected.
            return whole > 0 ? Math.Min(1, part / (double)whole) : 1;
        }
    }
}

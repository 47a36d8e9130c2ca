/*
 * Data contracts for the JSON the launcher reads: a manifest with the server address, news,
 * launcher build and per-file entries, and a separate server status reply.
 * DataContractJsonSerializer maps each property by its DataMember name, so "p", "s" and "h" are
 * the JSON keys for path, size and hash. Members absent from the JSON keep their default value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DravaVia.Launcher.Core
{
    [DataContract]
    public sealed class Manifest
    {
        [DataMember(Name = "version")] public string Version { get; set; }
        [DataMember(Name = "server")] public ServerInfo Server { get; set; }
        [DataMember(Name = "site")] public string Site { get; set; }
        [DataMember(Name = "news")] public List<NewsItem> News { get; set; }
        [DataMember(Name = "launcher")] public LauncherInfo Launcher { get; set; }
        [DataMember(Name = "files")] public List<FileEntry> Files { get; set; }

        /// <summary>
        /// Generic, so the same call can build a Manifest, a ServerStatus or any other contract
        /// type.
        /// </summary>
        public static T Parse<T>(Stream json)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            return (T)serializer.ReadObject(json);
        }

        public static T Parse<T>(string json)
        {
            // The text is encoded as UTF-8 into a memory stream and handed to the stream overload.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return Parse<T>(stream);
        }
    }

    [DataContract]
    public sealed class ServerInfo
    {
        [DataMember(Name = "ip")] public string Ip { get; set; }
        [DataMember(Name = "port")] public int Port { get; set; }
    }

    [DataContract]
    public sealed class NewsItem
    {
        [DataMember(Name = "tag")] public string Tag { get; set; }
        [DataMember(Name = "title")] public string Title { get; set; }
        [DataMember(Name = "date")] public string Date { get; set; }
        [DataMember(Name = "url")] public string Url { get; set; }
    }

    [DataContract]
    public sealed class LauncherInfo
    {
        [DataMember(Name = "version")] public string Version { get; set; }
        [DataMember(Name = "size")] public long Size { get; set; }
        [DataMember(Name = "h")] public string Hash { get; set; }
    }

    [DataContract]
    public sealed class FileEntry
    {
        [DataMember(Name = "p")] public string Path { get; set; }
        [DataMember(Name = "s")] public long Size { get; set; }
        [DataMember(Name = "h")] public string Hash { get; set; }
    }

    [DataContract]
    public sealed class ServerStatus
    {
        [DataMember(Name = "online")] public bool Online { get; set; }
        /// <summary>
        /// Nullable, so it stays null when the reply has no player count.
        /// </summary>
        [DataMember(Name = "players")] public int? Players { get; set; }
    }
}

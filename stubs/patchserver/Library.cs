// 게임 패치 서버(정적 파일 서버)의 대역(stand-in): Songs.csv 의 곡을 게임의 코드(JsonUtility, CryptManager)로 파일로 만들고,
// 번들마다 저장소 zip 과 ServerVersion.txt 를 쓴다.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DALTENIA.Version;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

namespace PatchServer
{
    public class Song
    {
        public string bundle;
        public string root;
        public MusicInfo info;
        public Dictionary<MODE, int> levels;
    }

    public static class Library
    {
        public const string REPOSITORY = "DALTENIA_PatchServer";

        private static readonly byte[] audio = ReadResource("Silence.ogg");
        private static readonly int audioMilliSec = ReadAudioLength();

        public static readonly Song[] songs = ReadSongs();
        public static readonly string[] bundles = songs.Select(s => s.bundle).Distinct().ToArray();

        public static string[] RootNames => songs.Select(s => s.root).ToArray();

        // 폴더에 DALTENIA_PatchServer/raw/ServerFile/ServerVersion.txt 와 archive/refs/heads/<번들>.zip 을 만든다.
        public static void Build(string folder, int versionClient)
        {
            string raw = Path.Combine(folder, REPOSITORY, "raw", "ServerFile");
            string heads = Path.Combine(folder, REPOSITORY, "archive", "refs", "heads");
            Directory.CreateDirectory(raw);
            Directory.CreateDirectory(heads);

            var data = new VersionData();
            data.versionClient = versionClient;
            data.patchUrl = string.Empty;
            for (int i = 0; i < bundles.Length; i++)
            {
                byte[] zip = MakeZip(bundles[i]);
                File.WriteAllBytes(Path.Combine(heads, bundles[i] + ".zip"), zip);

                var patch = new Patch();
                patch.bundleName = bundles[i];
                patch.size = (ulong)zip.Length;
                patch.bundleVersion = 1;
                patch.applyVersion = i + 1;
                patch.removeFolders = new string[0];
                data.patchList.Add(patch);
            }
            File.WriteAllText(Path.Combine(raw, "ServerVersion.txt"), JsonUtility.ToJson(data, true));
        }

        // 저장소 루트 폴더, 곡 폴더마다 폴더 항목과 그 파일들.
        private static byte[] MakeZip(string bundle)
        {
            var memory = new MemoryStream();
            using (var zip = new ZipOutputStream(memory))
            {
                zip.IsStreamOwner = false;
                string root = REPOSITORY + "-" + bundle + "/";
                zip.PutNextEntry(new ZipEntry(root));
                foreach (var song in songs.Where(s => s.bundle == bundle))
                {
                    string folder = root + song.root + "/";
                    zip.PutNextEntry(new ZipEntry(folder));
                    foreach (var file in MakeFiles(song))
                    {
                        zip.PutNextEntry(new ZipEntry(folder + file.Key));
                        zip.Write(file.Value, 0, file.Value.Length);
                    }
                }
            }
            return memory.ToArray();
        }

        private static Dictionary<string, byte[]> MakeFiles(Song song)
        {
            var files = new Dictionary<string, byte[]>();
            files[song.root + ".ogg"] = audio;
            files[song.root + ".info"] = Encrypt(song.info);
            int seed = Array.IndexOf(songs, song);
            foreach (var level in song.levels)
            {
                var sheet = MakeSheet(song, level.Key, level.Value, seed++);
                files[sheet.fileName + ".txt"] = Encrypt(sheet);
            }
            return files;
        }

        // 반 박자 간격의 단노트 4 + 레벨 개(높은 레벨은 다 놓치면 HP 가 다한다), 마지막 하나는 롱노트.
        private static MusicSheet.SheetData MakeSheet(Song song, MODE mode, int level, int seed)
        {
            double step = 30000d / song.info.bpm;
            int count = 4 + level;
            var notes = new NoteData[count];
            for (int i = 0; i < count; i++)
            {
                double head = Math.Round(1000 + i * step);
                notes[i].type = NOTE.Single;
                notes[i].index = (seed + i * 3) % 4;
                notes[i].headMilliSec = head;
                notes[i].tailMilliSec = head;
            }
            notes[count - 1].type = NOTE.Long;
            notes[count - 1].tailMilliSec = Math.Min(Math.Round(notes[count - 1].headMilliSec + step * 4), audioMilliSec - 500);

            var sheet = new MusicSheet.SheetData();
            sheet.fileName = song.root + " " + mode;
            sheet.maker = "PatchServer";
            sheet.key = KEY.Key4;
            sheet.mode = mode;
            sheet.level = level;
            sheet.notes = notes;
            return sheet;
        }

        private static byte[] Encrypt(object data)
        {
            return Encoding.UTF8.GetBytes(CryptManager.Encrypt(JsonUtility.ToJson(data, true)));
        }

        private static Song[] ReadSongs()
        {
            string[] lines = Encoding.UTF8.GetString(ReadResource("Songs.csv")).Split('\n')
                .Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#")).ToArray();
            string[] header = lines[0].Split(',');
            var list = new List<Song>();
            var bundleNames = new List<string>();
            foreach (string line in lines.Skip(1))
            {
                string[] cells = line.Split(',');
                if (!bundleNames.Contains(cells[0]))
                    bundleNames.Add(cells[0]);

                var song = new Song();
                song.bundle = cells[0];
                song.root = cells[1];
                song.info = new MusicInfo();
                song.info.title = cells[2];
                song.info.artist = cells[3];
                song.info.musicCategory = Enum.Parse<MUSIC_CATEGORY>(cells[4]);
                song.info.storyCategory = Enum.Parse<STORY_CATEGORY>(cells[5]);
                song.info.bpm = int.Parse(cells[6]);
                song.info.url = string.Empty;
                song.info.version = bundleNames.Count.ToString();
                song.info.time = audioMilliSec / 1000;
                song.levels = new Dictionary<MODE, int>();
                for (int i = 7; i < header.Length; i++)
                {
                    if (i < cells.Length && cells[i].Length > 0)
                        song.levels[Enum.Parse<MODE>(header[i])] = int.Parse(cells[i]);
                }
                list.Add(song);
            }
            return list.ToArray();
        }

        private static int ReadAudioLength()
        {
            using (var vorbis = new NVorbis.VorbisReader(new MemoryStream(audio), true))
                return (int)vorbis.TotalTime.TotalMilliseconds;
        }

        private static byte[] ReadResource(string name)
        {
            using (var stream = typeof(Library).Assembly.GetManifestResourceStream(name))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}

using ROFTools.Common.Integration;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace ROFTools.Common.Tests
{
    /// <summary>
    /// A temporary game folder that SystemSetup.BasePath points at: two .gtp archives in the
    /// stand-in's layout, loose files and the resaver stand-in. FileProvider indexes once per
    /// process, so the folder is laid out before its first call.
    /// </summary>
    public class GameFolder : IDisposable
    {
        public readonly string BasePath = Directory.CreateTempSubdirectory().FullName;

        public GameFolder()
        {
            string data = Path.Combine(BasePath, "data");
            string tool = Path.Combine(BasePath, "bin_editor", "mission_resaver");
            Directory.CreateDirectory(Path.Combine(data, "graphics"));
            Directory.CreateDirectory(Path.Combine(data, "Missions"));
            Directory.CreateDirectory(tool);

            WriteArchive(Path.Combine(data, "first.gtp"), "Missions/One.Mission", "packed mission",
                "\\Textures\\sky.txt", "packed sky", "readme.txt", "packed readme", "graphics/sky.txt", "packed graphics");
            WriteArchive(Path.Combine(data, "second.gtp"), "two.txt", "packed two");
            WriteArchive(Path.Combine(data, "other.dat"), "hidden.txt", "not an archive");
            File.WriteAllText(Path.Combine(data, "readme.txt"), "loose readme");
            File.WriteAllText(Path.Combine(data, "graphics", "sky.txt"), "loose graphics");
            File.WriteAllText(Path.Combine(data, "Missions", "Flight.Mission"), "loose mission");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "MissionResaver.exe"), Path.Combine(tool, "MissionResaver.exe"));

            SystemSetup.BasePath = BasePath;
        }

        private static void WriteArchive(string path, params string[] namesAndContents)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                for (int i = 0; i < namesAndContents.Length; i += 2)
                {
                    byte[] name = Encoding.UTF8.GetBytes(namesAndContents[i]);
                    byte[] data = Encoding.UTF8.GetBytes(namesAndContents[i + 1]);
                    writer.Write((ushort) name.Length);
                    writer.Write(name);
                    writer.Write(data.Length);
                    writer.Write(data);
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(BasePath, true);
        }
    }

    /// <summary>
    /// Every test that sets SystemSetup.BasePath, run one at a time on one game folder.
    /// </summary>
    [CollectionDefinition("Game folder")]
    public class GameFolderCollection : ICollectionFixture<GameFolder>
    {
    }
}

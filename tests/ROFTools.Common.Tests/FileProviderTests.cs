/*
 * Tests FileProvider against the GameFolder fixture: which archive entries are indexed, how names
 * are normalized and matched, and the order Load uses to resolve a name. That order is loose file
 * first, then packed entry, then a file on disk that is not packed. The tests share the fixture's
 * BasePath through the "Game folder" collection.
 */
using ROFTools.Common.Integration;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ROFTools.Common.Tests
{
    /// <summary>
    /// FileProvider over the game folder: the index of both archives, and where Load takes a file
    /// from.
    /// </summary>
    [Collection("Game folder")]
    public class FileProviderTests
    {
        private readonly GameFolder _game;

        public FileProviderTests(GameFolder game)
        {
            _game = game;
        }

        /// <summary>
        /// Reads the whole loaded stream as text. Disposing the reader also closes the stream
        /// FileProvider returned.
        /// </summary>
        private static string Load(string fileName)
        {
            using (StreamReader reader = new StreamReader(FileProvider.Load(fileName)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void BasePathPointsDataPathAtItsDataFolder()
        {
            Assert.Equal(Path.Combine(_game.BasePath, "data"), SystemSetup.DataPath);
        }

        [Fact]
        public void EnumeratePackagedFilesIndexesEveryArchive()
        {
            // Sorting ordinally puts upper-case names before lower-case ones, which fixes the
            // expected order.
            List<string> names = new List<string>(FileProvider.EnumeratePackagedFiles());
            names.Sort(StringComparer.Ordinal);

            // Names were written with "/" or a leading "\\" but come back with backslashes and no
            // leading separator. Only the .gtp files are indexed, so hidden.txt from other.dat is
            // absent. readme.txt and graphics\sky.txt are listed even though loose copies also
            // exist.
            Assert.Equal(new[] { "Missions\\One.Mission", "Textures\\sky.txt", "graphics\\sky.txt", "readme.txt", "two.txt" }, names);
        }

        [Fact]
        public void IsPackagedIgnoresCase()
        {
            Assert.True(FileProvider.IsPackaged("missions\\one.mission"));
            // Flight.Mission exists only as a loose file, so it is not packaged.
            Assert.False(FileProvider.IsPackaged("Missions\\Flight.Mission"));
        }

        [Fact]
        public void LoadExtractsPackedFilesFromEitherArchive()
        {
            // The query uses "/" while the index holds "\\", so Load also normalizes separators.
            Assert.Equal("packed mission", Load("Missions/One.Mission"));
            Assert.Equal("packed sky", Load("Textures/sky.txt"));
            Assert.Equal("packed two", Load("two.txt"));
        }

        [Fact]
        public void LoadPrefersALooseFileOverThePackedOne()
        {
            Assert.Equal("loose readme", Load("readme.txt"));
            // Both names are also packed in first.gtp, but the loose text is what comes back.
            Assert.Equal("loose graphics", Load("graphics/sky.txt"));
        }

        [Fact]
        public void LoadOpensUnpackedFilesFromDisk()
        {
            Assert.Equal("loose mission", Load("Missions/Flight.Mission"));
            // An absolute path under DataPath resolves to the same loose file as the relative
            // name.
            Assert.Equal("loose mission", Load(Path.Combine(SystemSetup.DataPath, "Missions", "Flight.Mission")));
            Assert.Throws<FileNotFoundException>(() => FileProvider.Load("missing.txt"));
        }
    }
}

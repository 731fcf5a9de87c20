/*
 * Tests MissionResaver against the tool that GameFolder copies to bin_editor/mission_resaver under
 * BasePath. A run leaves a .msnbin file beside the mission. When BasePath points where the tool is
 * absent, the exception names the full path that was expected.
 */
using ROFTools.Common.Integration;
using System.IO;
using Xunit;

namespace ROFTools.Common.Tests
{
    /// <summary>
    /// MissionResaver: the tool found under the game folder runs, and a missing one is named.
    /// </summary>
    [Collection("Game folder")]
    public class MissionResaverTests
    {
        private readonly GameFolder _game;

        public MissionResaverTests(GameFolder game)
        {
            _game = game;
        }

        [Fact]
        public void ResaveLeavesTheResavedMissionBesideIt()
        {
            new MissionResaver().Resave(Path.Combine(SystemSetup.DataPath, "Missions", "Flight.Mission"));

            // The copied tool writes the mission's text unchanged, so the output holds the input's
            // content under the .msnbin extension.
            Assert.Equal("loose mission", File.ReadAllText(Path.Combine(SystemSetup.DataPath, "Missions", "Flight.msnbin")));
        }

        [Fact]
        public void ResaveWithoutTheToolThrows()
        {
            string missing = Path.Combine(_game.BasePath, "missing");
            // BasePath is shared by the whole collection, so the finally block restores it.
            // Without that, later tests would look in the missing folder.
            try
            {
                SystemSetup.BasePath = missing;
                FileNotFoundException e = Assert.Throws<FileNotFoundException>(() => new MissionResaver().Resave("One.Mission"));
                // FileName carries the full tool path built from the new BasePath, not the mission
                // name.
                Assert.Equal(Path.Combine(missing, "bin_editor", "mission_resaver", "MissionResaver.exe"), e.FileName);
            }
            finally
            {
                SystemSetup.BasePath = _game.BasePath;
            }
        }
    }
}

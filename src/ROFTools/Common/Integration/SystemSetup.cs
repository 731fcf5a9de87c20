/*
 * Holds the game's install path and its derived data path as static state, starting from a fixed
 * default. FileProvider and MissionResaver read these paths.
 */
using System.IO;

namespace ROFTools.Common.Integration
{
    public class SystemSetup
    {
        private static string _basePath;
        private static string _dataPath;

        static SystemSetup()
        {
            _basePath = @"C:\Program Files (x86)\Rise of Flight";
            UpdatePaths();
        }

        private static void UpdatePaths()
        {
            _dataPath = Path.Combine(_basePath, "data");
        }

        public static string BasePath
        {
            get { return _basePath; }
            set
            {
                // A new value recomputes DataPath as BasePath\data, while assigning the same value
                // skips that work.
                if (_basePath != value)
                {
                    _basePath = value;
                    UpdatePaths();
                }
            }
        }

        public static string DataPath
        {
            get { return _dataPath; }
        }
    }
}

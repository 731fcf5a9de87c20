/*
 * Runs an external resaver executable from the game's editor folder on one mission file, passing
 * the data directory. It blocks until the tool exits or a one-minute limit passes.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ROFTools.Common.Integration
{
    public class MissionResaver
    {
        public void Resave(string missionFileName)
        {
            string processPath = Path.Combine(SystemSetup.BasePath, "bin_editor", "mission_resaver",
                "MissionResaver.exe");

            // Checked up front so a missing tool gives a FileNotFoundException naming the expected
            // path.
            if (! File.Exists(processPath))
            {
                throw new FileNotFoundException("Cannot find mission resaver tool.", processPath);
            }

            ProcessStartInfo psi = new ProcessStartInfo(processPath)
                                   {
                                       WorkingDirectory = Path.GetDirectoryName(processPath),
                                       Arguments = string.Format("-d \"{0}\" -f \"{1}\"", SystemSetup.DataPath,
                                           missionFileName),
                                       CreateNoWindow = true
                                   };

            using (var proc = Process.Start(psi))
            {
                // WaitForExit takes milliseconds, so the limit is 60000 ms; running past it
                // throws.
                if (! proc.WaitForExit(1000*60))
                    throw new InvalidOperationException("Resaver is taking too long to complete.");
            }
        }
    }
}

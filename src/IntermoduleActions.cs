/*
 * Moves a settings folder under the user's local application data from one relative name to
 * another by recursively copying it and then deleting the source. Any error is swallowed, so the
 * move may be left partly done.
 */
using System;
using System.IO;

namespace TordeZo.BuildingAcoustics {
    static class IntermoduleActions {
        internal static void MoveSettingsFolder(string fromFolder, string toFolder) {
            var localFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            var oldSettingsFolder = Path.Combine(localFolder, fromFolder);
            if (Directory.Exists(oldSettingsFolder)) {
                try {
                    Copy(oldSettingsFolder,Path.Combine(localFolder, toFolder));
                    // Deletion runs only after the whole copy has finished, so a failed copy keeps
                    // the source.
                    Directory.Delete(oldSettingsFolder,true);
                } catch (Exception) {
                }
            }
        }
        private static void Copy(string sourceDirectory, string targetDirectory) {
            var diSource = new DirectoryInfo(sourceDirectory);
            var diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }
        private static void CopyAll(DirectoryInfo source, DirectoryInfo target) {
            Directory.CreateDirectory(target.FullName);
            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles()) {
                // Files of the same name already in the target are overwritten.
                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories()) {
                // CreateSubdirectory also succeeds when the folder already exists.
                var nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }
    }
}

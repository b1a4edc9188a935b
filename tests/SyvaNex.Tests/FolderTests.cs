/*
 * Checks Util's folder helpers on a fresh temporary export folder: a snapshot folder is created
 * under it, renamed in place or deleted with its contents, and refused renames throw without
 * moving it. xUnit builds a new instance for each test, so each test gets its own folder from the
 * constructor and loses it in Dispose.
 */
using System;
using System.IO;
using SyvaNex.Client;
using Xunit;

namespace SyvaNex.Tests
{
    // The time-lapse export's snapshot folder: made under the export folder, then renamed after the
    // video or deleted.
    public class FolderTests : IDisposable
    {
        /// <summary>
        /// The N format gives 32 hex digits without dashes, so each instance's folder name is new
        /// and runs do not collide on leftovers.
        /// </summary>
        private readonly string _exportFolder = Path.Combine(Path.GetTempPath(), "SyvaNexExport" + Guid.NewGuid().ToString("N"));

        public FolderTests()
        {
            Directory.CreateDirectory(_exportFolder);
        }

        public void Dispose()
        {
            // Recursive, so frames and any folder a test renamed inside it go too.
            Directory.Delete(_exportFolder, true);
        }

        private string MakeSnapshotFolder(string name)
        {
            // Util gets the parent and the name apart; the test builds the full path itself, so it
            // asserts that Util makes the folder directly under the parent.
            Util.CheckandCreateFolder(_exportFolder, name);
            return Path.Combine(_exportFolder, name);
        }

        [Fact]
        public void The_snapshot_folder_is_made_then_given_the_videos_name()
        {
            string snapshots = MakeSnapshotFolder("snapshots");
            Assert.True(Directory.Exists(snapshots));

            // Only a new name is passed, and the asserts below expect the folder to stay under the
            // same parent with that name.
            Util.RenameFolder(snapshots, "Cam - 1-2-2026 - 2-2-2026 (4iph - 0.5int)");

            Assert.False(Directory.Exists(snapshots));
            Assert.True(Directory.Exists(Path.Combine(_exportFolder, "Cam - 1-2-2026 - 2-2-2026 (4iph - 0.5int)")));
        }

        [Fact]
        public void Renaming_refuses_an_empty_name_a_missing_folder_and_a_name_already_taken()
        {
            string snapshots = MakeSnapshotFolder("snapshots");
            MakeSnapshotFolder("taken");

            Assert.Throws<ArgumentException>(() => Util.RenameFolder(snapshots, " "));
            Assert.Throws<DirectoryNotFoundException>(() => Util.RenameFolder(Path.Combine(_exportFolder, "missing"), "video"));
            // Checked after all three refusals, so this shows the failed renames left the snapshot
            // folder where it was.
            Assert.Throws<IOException>(() => Util.RenameFolder(snapshots, "taken"));
            Assert.True(Directory.Exists(snapshots));
        }

        [Fact]
        public void The_snapshot_folder_is_deleted_with_its_frames()
        {
            string snapshots = MakeSnapshotFolder("snapshots");
            // A file inside makes the folder non-empty, so DeleteDirectory has to remove contents
            // as well as the folder.
            File.WriteAllText(Path.Combine(snapshots, "img0000.jpg"), "frame");

            Util.DeleteDirectory(snapshots);

            Assert.False(Directory.Exists(snapshots));
        }

        [Fact]
        public void Disk_space_is_not_ok_for_a_drive_that_is_not_there()
        {
            // Relies on the test machine having no Q: drive; DiskSpaceOK must then answer false
            // instead of throwing.
            Assert.False(Util.DiskSpaceOK("Q:"));
        }
    }
}

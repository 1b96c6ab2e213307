/*
 * Checks that the file commands can be undone cleanly. The test creates a fresh temp folder, runs
 * directory, file and rename commands inside it, and checks the file under its renamed path. It
 * then undoes the commands last-first and expects the folder to be empty again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VallaBex.Commands;
using Xunit;

namespace AppDeploy.Tests
{
    public class CommandTests
    {
        [Fact]
        public void CommandsUndoneInReverseOrderLeaveTheDiskAsItWas()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(root);
            var download = Path.Combine(root, "download");
            // The rename moves the whole download tree, so the commands undone after it work on
            // the paths they originally created.
            var commands = new List<ICommand>
            {
                new CreateDirectoryCommand(download),
                new CreateDirectoryCommand(Path.Combine(download, "sub")),
                new CreateFileCommand(Path.Combine(download, "sub", "app.exe"), new byte[] { 1, 2, 3 }),
                new RenameDirectoryCommand(download, Path.Combine(root, "1.0.0.0")),
            };
            foreach (var command in commands)
                command.Execute();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(root, "1.0.0.0", "sub", "app.exe")));

            // Reverse order puts the rename back before the file and the directories that contain
            // it are removed.
            foreach (var command in Enumerable.Reverse(commands))
                command.Undo();

            Assert.Empty(Directory.GetFileSystemEntries(root));
            // The test, not a command, created the root, so the test deletes it itself.
            Directory.Delete(root);
        }
    }
}

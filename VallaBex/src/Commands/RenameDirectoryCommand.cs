/*
 * Moves a directory to a new path and moves it back on undo; Undo starts from the destination, so
 * it assumes Execute succeeded.
 */
using System.IO;

namespace VallaBex.Commands
{
    public class RenameDirectoryCommand : ICommand
    {
        private string _src;
        private string _dest;

        public RenameDirectoryCommand(string src, string dest)
        {
            _src = src;
            _dest = dest;
        }

        public void Execute()
        {
            var dirInfo = new DirectoryInfo(_src);
            // MoveTo throws if the destination already exists, which is why callers must pick an
            // unused name first.
            dirInfo.MoveTo(_dest);
        }

        public void Undo()
        {
            var dirInfo = new DirectoryInfo(_dest);
            dirInfo.MoveTo(_src);
        }

        public string Description
        {
            get
            {
                return $"Rename directory [{_src}] to [{_dest}]";
            }
        }
    }
}

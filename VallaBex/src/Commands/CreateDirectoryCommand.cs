/*
 * Creates one directory and deletes it on undo; the non-recursive Delete needs the directory to be
 * empty, so its contents must be undone first.
 */
using System.IO;

namespace VallaBex.Commands
{
    public class CreateDirectoryCommand : ICommand
    {
        private string _path;

        public CreateDirectoryCommand(string path)
        {
            _path = path;
        }

        public void Execute()
        {
            Directory.CreateDirectory(_path);
        }

        public void Undo()
        {
            Directory.Delete(_path);
        }

        public string Description
        {
            get
            {
                return $"Create directory [{_path}]";
            }
        }
    }
}

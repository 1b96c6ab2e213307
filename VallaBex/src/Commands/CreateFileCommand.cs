/*
 * Writes a byte array to a file, overwriting any existing file of that name, and deletes the file
 * on undo.
 */
using System.IO;

namespace VallaBex.Commands
{
    public class CreateFileCommand : ICommand
    {
        private string _fileName;
        private byte[] _data;

        public CreateFileCommand(string fileName, byte[] data)
        {
            _fileName = fileName;
            _data = data;
        }

        public void Execute()
        {
            File.WriteAllBytes(_fileName, _data);
        }

        public void Undo()
        {
            // Undo deletes the file rather than restoring it, so a file overwritten by Execute
            // does not come back.
            File.Delete(_fileName);
        }

        public string Description
        {
            get
            {
                return $"Create file [{_fileName}]";
            }
        }
    }
}

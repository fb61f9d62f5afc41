// Stand-in for PCLStorage, which no registry here serves: a small working replacement on
// real files. LocalStorage is this user's LocalApplicationData folder (XDG_DATA_HOME moves it).
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    /// <summary>
    /// Only two of PCLStorage's collision options are here; its GenerateUniqueName and FailIfExists
    /// have no counterpart in this stub.
    /// </summary>
    public enum CreationCollisionOption { ReplaceExisting, OpenIfExists }

    public interface IFolder
    {
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFile> CreateFileAsync(string name, CreationCollisionOption option);
    }

    public interface IFile
    {
        Task<string> ReadAllTextAsync();
        Task WriteAllTextAsync(string contents);
    }

    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        public IFolder LocalStorage
        {
            get
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                Directory.CreateDirectory(path);
                return new Folder { Path = path };
            }
        }
    }

    public class Folder : IFolder
    {
        public string Path { get; set; }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
        }

        public async Task<IFile> CreateFileAsync(string name, CreationCollisionOption option)
        {
            var file = new LocalFile { Path = System.IO.Path.Combine(Path, name) };
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(file.Path))
            {
                await file.WriteAllTextAsync("");
            }
            return file;
        }
    }

    public class LocalFile : IFile
    {
        public string Path { get; set; }

        public Task<string> ReadAllTextAsync()
        {
            return File.ReadAllTextAsync(Path);
        }

        public Task WriteAllTextAsync(string contents)
        {
            return File.WriteAllTextAsync(Path, contents);
        }
    }
}

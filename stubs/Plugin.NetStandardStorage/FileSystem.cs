// Stand-in for Plugin.NetStandardStorage: the file system on real folders, LocalStorage being the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.NetStandardStorage.Abstractions.Interfaces;

namespace Plugin.NetStandardStorage.Implementations
{
    public class FileSystem : IFileSystem
    {
        /// <summary>
        /// The app's data folder: MOBILE_APP_DATA when set, else "Mobile" under the user's local
        /// application data folder. Created if missing.
        /// </summary>
        public IFolder LocalStorage
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("MOBILE_APP_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mobile");
                }
                Directory.CreateDirectory(path);
                return new Folder(path);
            }
        }
    }

    public class Folder : IFolder
    {
        private readonly string _path;

        public Folder(string path)
        {
            _path = path;
        }

        public IList<IFile> GetFiles()
        {
            return Directory.GetFiles(_path).Select(x => (IFile)new LocalFile(x)).ToList();
        }
    }

    public class LocalFile : IFile
    {
        public LocalFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string Name => Path.GetFileName(FullPath);
        public string FullPath { get; }

        /// <summary>
        /// Others may keep the file open for reading and writing meanwhile (a database in use).
        /// Opening for reading needs the file to exist; opening for writing creates it.
        /// </summary>
        public Stream Open(FileAccess access)
        {
            var mode = access == FileAccess.Read ? FileMode.Open : FileMode.OpenOrCreate;
            return new FileStream(FullPath, mode, access, FileShare.ReadWrite);
        }
    }
}

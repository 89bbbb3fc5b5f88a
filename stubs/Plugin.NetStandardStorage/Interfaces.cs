// Stand-in for Plugin.NetStandardStorage: the file system, folder and file abstractions.
using System.Collections.Generic;
using System.IO;

namespace Plugin.NetStandardStorage.Abstractions.Interfaces
{
    public interface IFileSystem
    {
        /// <summary>
        /// The app's own data folder.
        /// </summary>
        IFolder LocalStorage { get; }
    }

    public interface IFolder
    {
        /// <summary>
        /// The files directly in this folder.
        /// </summary>
        IList<IFile> GetFiles();
    }

    public interface IFile
    {
        string Name { get; }
        string FullPath { get; }
        Stream Open(FileAccess access);
    }
}

/*
 * Wraps file and directory access so callers can read a whole file as text, stream a write through
 * their own function, and make sure a folder exists before writing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FunctionalProgramming;

namespace ConnectionSettings.Infrastructure.Details;

internal sealed class FileSystemService : IFileSystemService
{
    public Task<string> ReadFile(string filePath)
    {
        return File.ReadAllTextAsync(filePath);
    }

    public Task WriteFile(Func<Stream, Task> writeFunc, string filePath)
    {
        // FileMode.Create replaces any existing content, so after a write the file holds only what
        // writeFunc produced.
        return new FileStream(filePath, new FileStreamOptions
            {
                Mode = FileMode.Create,
                Access = FileAccess.Write,
                Options = FileOptions.Asynchronous
            })
            .UsingAsync(fileStream =>
            {
                return writeFunc(fileStream);
            });
    }

    public void CreateDirectoryIfNotExist(string folderPath)
    {
        if (!Directory.Exists(folderPath))
            Directory.CreateDirectory(folderPath);
    }
}

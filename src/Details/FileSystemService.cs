/*
 * Thin wrappers over File and Directory that the serializer uses to read, write and create
 * settings folders.
 */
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
        // FileMode.Create creates the file or truncates it, so each write replaces the whole
        // content.
        return new FileStream(filePath, new FileStreamOptions
        {
            Mode = FileMode.Create,
            Access = FileAccess.Write,
            Options = FileOptions.Asynchronous
        }).UsingAsync(fileStream => writeFunc(fileStream));
    }
    public void CreateDirectoryIfNotExist(string folderPath)
    {
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
    }
}

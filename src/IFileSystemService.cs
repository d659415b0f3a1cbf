/*
 * Reads files, writes through a stream callback, and creates folders for the serializer.
 */
namespace ConnectionSettings.Infrastructure;

public interface IFileSystemService
{
    Task<string> ReadFile(string filePath);

    Task WriteFile(Func<Stream, Task> writeFunc, string filePath);

    void CreateDirectoryIfNotExist(string folderPath);
}

using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Utility.Extensions
{
    public static class FileInfoAbstractionExtensions
    {
        // Add overwrite support
        public static async Task CopyToAsync(this IFileInfo file, string destinationFileName, bool overwrite = false)
        {
            var fileMode = overwrite ? FileMode.Create : FileMode.CreateNew;

            // Both streams are opened for asynchronous I/O with a 4096-byte buffer, so the copy
            // does not block a thread on disk waits.
            using var sourceStream =
                file.FileSystem.FileStream.Create(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 4096,
                    true);

            // FileShare.None keeps other readers and writers off the destination until the copy
            // finishes and the stream is disposed.
            using var destinationStream =
                file.FileSystem.FileStream.Create(destinationFileName, fileMode, FileAccess.Write, FileShare.None,
                    4096, true);

            await sourceStream.CopyToAsync(destinationStream).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes file if it exists. Just a single call so I don't need to check once again in the caller code
        /// </summary>
        /// <remarks> From docs 
        /// Because UNC path names are not legacy MS-DOS path names, the .NET Framework supports them outside the scope of the directory size limits. Whereas the .NET Framework imposes the MS-DOS limitation that restricts a path to a maximum length of 260 characters, restricting the name of a local directory to 248 characters, UNC paths can be up to 260 characters long, which restricts the name of a local directory to 244 characters.
        /// </remarks>
        public static void DeleteIfExists(this IFileInfo fileInfo)
        {
            // The existence check and Delete are separate calls, so a file removed in between can
            // still make Delete throw.
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }
        }
    }
}

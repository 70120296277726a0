using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Utility.Extensions
{
    public static class DirectoryInfoAbstractionExtensions
    {
        /// <summary>
        /// Returns the first candidate directory that does not yet exist; nothing is created, so
        /// another writer can still take the name before the caller creates it.
        /// </summary>
        public static IDirectoryInfo GenerateNewSubdirectoryInfo(this IDirectoryInfo root,
            IFileSystem fileSystem,
            SubdirectoryRenameStrategy subdirectoryRenameStrategy,
            int attemptsCount = 64)
        {
            // Attempt numbers run from 0 to attemptsCount - 1; with the default of 64 the default
            // generator tries "Name" through "Name (63)".
            for (var i = 0; i < attemptsCount; i++)
            {
                var directoryName = subdirectoryRenameStrategy.Invoke(i);

                var path = fileSystem.Path.Combine(root.FullName, directoryName);
                var directoryInfo = fileSystem.DirectoryInfo.FromDirectoryName(path);
                if (!directoryInfo.Exists)
                {
                    return directoryInfo;
                }
            }

            // Reached only when every candidate name already exists, or when attemptsCount is zero
            // or negative.
            throw new InvalidOperationException(
                "Can't generate new subdirectory info, reached renaming attempts count limit.");
        }

        public static IDirectoryInfo GenerateNewSubdirectoryInfo(this IDirectoryInfo root,
            IFileSystem fileSystem,
            string desiredBaseName,
            int attemptsCount = 64)
        {
            return GenerateNewSubdirectoryInfo(root, fileSystem, GetDefaultSubdirectoryNameGenerator(desiredBaseName),
                attemptsCount);
        }

        /// <summary>
        /// Attempt 0 keeps the plain name and later attempts add a suffix, e.g. "Shots", "Shots
        /// (1)", "Shots (2)".
        /// </summary>
        public static SubdirectoryRenameStrategy GetDefaultSubdirectoryNameGenerator(string desiredName)
        {
            return attemptNum => attemptNum == 0
                ? desiredName
                : $"{desiredName} ({attemptNum})";
        }

        /// <summary>
        /// The target directory must already exist; files go in first, then each subdirectory is
        /// created and filled recursively, and files already in the target are overwritten.
        /// </summary>
        public static async Task CopyContentsToAsync(this IDirectoryInfo directoryInfo, IDirectoryInfo targetDirectory)
        {
            foreach (var file in directoryInfo.EnumerateFiles())
            {
                var targetFileName = file.FileSystem.Path.Combine(targetDirectory.FullName, file.Name);
                await file.CopyToAsync(targetFileName, true).ConfigureAwait(false);
            }

            foreach (var subDirectory in directoryInfo.EnumerateDirectories())
            {
                // CreateSubdirectory does not fail on an existing folder, so copying into a partly
                // filled target merges the two.
                var targetDirectoryInfo = targetDirectory.CreateSubdirectory(subDirectory.Name);
                await CopyContentsToAsync(subDirectory, targetDirectoryInfo).ConfigureAwait(false);
            }
        }
        
        /// <summary>
        /// Deletes directory if it exists.
        /// </summary> 
        ///<remarks> From docs
        /// Because UNC path names are not legacy MS-DOS path names, the .NET Framework supports them outside the scope of the directory size limits. Whereas the .NET Framework imposes the MS-DOS limitation that restricts a path to a maximum length of 260 characters, restricting the name of a local directory to 248 characters, UNC paths can be up to 260 characters long, which restricts the name of a local directory to 244 characters.
        /// </remarks>
        public static void DeleteIfExists(this IDirectoryInfo directoryInfo, bool isRecursive = true)
        {
            // The check and the delete are separate calls, so a directory removed in between still
            // makes Delete throw.
            if (directoryInfo.Exists)
            {
                directoryInfo.Delete(isRecursive);
            }
        }
    }
}

/*
 * Turns raw file-system notifications under the projects data directory into events that carry a
 * project folder name and a file name. The watcher is configured and started in the constructor,
 * so events can arrive from construction until Dispose. Created and Changed both go to one
 * handler, and Deleted goes to another. GetEventArgs decides which paths produce an event.
 */
namespace Valmetra.Photo3DStudio.Services.ProjectManagement
{
    using System;
    using System.IO;
    using System.IO.Abstractions;
    using Valmetra.Photo3DStudio.Common;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
    using Serilog;

    /// <summary>
    /// Watches the projects data folder and its subfolders, and reports creations and changes (as
    /// changes) and deletions of files lying exactly one folder deep.
    /// </summary>
    internal class ProjectFilesWatcherService : IProjectFilesWatcherService
    {
        private readonly EnhancedFileSystemWatcher _fileSystemWatcher;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// The root path is stripped from every notified path to get the part relative to the
        /// projects data directory.
        /// </summary>
        private readonly string _rootPath;

        public ProjectFilesWatcherService(IFileSystem fileSystem, IProjectsLocationProviderService projectsLocationProviderService)
        {
            _fileSystem = fileSystem;

            _rootPath = projectsLocationProviderService.ProjectsDataDirectory.FullName;

            _fileSystemWatcher = new EnhancedFileSystemWatcher(1000)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size |
                               NotifyFilters.LastWrite | NotifyFilters.CreationTime
            };

            // The handlers are attached before Path is set and EnableRaisingEvents is turned on,
            // so no notification arrives before a handler exists.
            _fileSystemWatcher.Changed += FileSystemWatcherOnChanged;
            _fileSystemWatcher.Created += FileSystemWatcherOnChanged;
            _fileSystemWatcher.Deleted += FileSystemWatcherOnDeleted;
            _fileSystemWatcher.Path = _rootPath;

            _fileSystemWatcher.IncludeSubdirectories = true;
            _fileSystemWatcher.EnableRaisingEvents = true;
        }

        public event TypedEventHandler<IProjectFilesWatcherService, ProjectFileChangedEventArgs> ProjectFileChanged;

        public event TypedEventHandler<IProjectFilesWatcherService, ProjectFileChangedEventArgs> ProjectFileDeleted;

        /// <summary>
        /// Disposing the watcher stops notifications. No event of this service fires afterwards.
        /// </summary>
        public void Dispose()
        {
            _fileSystemWatcher?.Dispose();
        }

        private void FileSystemWatcherOnDeleted(object sender, FileSystemEventArgs e)
        {
            var args = GetEventArgs(e.FullPath);

            if (args != null)
            {
                // Deletions raise the event first and then log, while changes log first and then
                // raise.
                ProjectFileDeleted?.Invoke(this, args);

                Log.Information("Deleted file {File}", args);
            }
        }

        private void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs e)
        {
            var args = GetEventArgs(e.FullPath);

            if (args != null)
            {
                Log.Information("Changed file {File}", args);

                ProjectFileChanged?.Invoke(this, args);
            }
        }

        private ProjectFileChangedEventArgs? GetEventArgs(string fullPath)
        {
            // Replace removes every occurrence of the root, not only the leading one. For example,
            // with root C:\Data, the path C:\Data\abc\img.jpg becomes \abc\img.jpg.
            fullPath = fullPath.Replace(_rootPath, string.Empty);

            // Empty entries are removed, so the leading separator adds no part. The example above
            // splits into "abc" and "img.jpg".
            var parts = fullPath.Split(new[] { _fileSystem.Path.DirectorySeparatorChar, }, StringSplitOptions.RemoveEmptyEntries);

            switch (parts.Length)
            {
                // A single part is a project folder itself, such as \abc. It is dropped without
                // logging.
                case 1:
                    return null;

                // Exactly two parts produce the event, here with project "abc" and file "img.jpg".
                case 2:
                    return new ProjectFileChangedEventArgs(parts[0], parts[1]);

                // Deeper paths, such as \abc\sub\x.jpg, and the root itself, which has zero parts,
                // are logged as a warning and dropped.
                default:
                    Log.Warning("Unexpected filesystem change event for path {Path}", fullPath);
                    return null;
            }
        }
    }
}

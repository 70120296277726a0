/*
 * Exports a photo set as an HTML player. Each image is loaded, rotated or flipped, run through the
 * project's filters, resized for every zoom level and saved as a JPEG. After that, the page
 * template and the script are read from embedded resources and written into the target directory.
 * GetTargetDirectory, GetPageFile and GetFramesDirectory derive every path from the profile on
 * each call, so the existence check, the cleanup and the export all agree on the same paths. Rows
 * are exported one after another, and the images within a row in parallel. If the export fails,
 * the page and the frames directory are deleted and the exception is thrown again.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Valmetra.Photo3DStudio.Utility.Extensions;

namespace Valmetra.Photo3DStudio.Export.BackgroundProcesses.Models
{
    /// <summary>
    /// Writes the processed frames at every zoom level of the profile and a player page that shows
    /// them: &lt;name&gt;.html and player.js in the target directory, the frames in
    /// &lt;name&gt;/&lt;zoom&gt;/&lt;row&gt;_&lt;column&gt;.jpg beside them.
    /// </summary>
    internal class ExportHtmlPlayerBackgroundProcess : ExportBackgroundProcessBase<HtmlPlayerExportProfile>
    {
        /// <summary>
        /// Used twice: as the resource name (read as "HtmlPlayer.player.js") and as the name of the
        /// file written beside the page.
        /// </summary>
        private const string PlayerScriptName = "player.js";

        private readonly IFileSystem _fileSystem;
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;
        private readonly INotificationService _notificationService;

        public ExportHtmlPlayerBackgroundProcess(
            PhotoSet photoSet,
            HtmlPlayerExportProfile exportProfile,
            IFileSystem fileSystem,
            IProjectsLocationProviderService projectsLocationProviderService,
            IApplicationConfigurationProviderService applicationConfigurationProviderService,
            INotificationService notificationService) : base(photoSet, exportProfile)
        {
            _fileSystem = fileSystem;
            _projectsLocationProviderService = projectsLocationProviderService;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _notificationService = notificationService;
        }

        protected override async Task ExportAsync()
        {
            // Both sizes must be at least 10 pixels. For example, a profile of 1920x8 only shows
            // the error and writes nothing.
            if (ExportProfile.ResolutionX < 10 || ExportProfile.ResolutionY < 10)
            {
                await MessageService.ShowErrorAsync(LanguageService.GetString("Minimal image resolution is 10x10 pixels")).ConfigureAwait(false);
                return;
            }

            // A null or empty zoom list becomes the single level 100, so frames come out at
            // exactly ResolutionX by ResolutionY. The same array is passed to the settings, so the
            // page asks for exactly the folders that are written.
            var zoomLevels = ExportProfile.ZoomLevels?.Count > 0 ? ExportProfile.ZoomLevels.ToArray() : new[] { 100 };
            var targetDir = GetTargetDirectory();
            try
            {
                // Creates the frames directory, with its parent directories, before the parallel
                // workers write into its zoom subfolders.
                GetFramesDirectory().Create();
                for (var rowIndex = 0; rowIndex < PhotoSet.Rows.Count; rowIndex++)
                {
                    // The lambda captures this per-iteration copy, not the shared loop counter.
                    var row = rowIndex;
                    // Parallel.ForEach returns only when the whole row is done. Its index overload
                    // supplies the column as a long, which gives the "row_column" file names.
                    Parallel.ForEach(PhotoSet.Rows[row].Images,
                        new ParallelOptions { MaxDegreeOfParallelism = _applicationConfigurationProviderService.Configuration.Performance.MaxDegreeOfParallelism },
                        (image, state, column) => ExportFrame(image, row, (int)column, zoomLevels));
                }

                // After a cancel, some frames may be missing. Returning here writes no page and no
                // script and sends no notification; the frames already written stay in place.
                if (CancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Serialized as JSON into the page. The horizontal frame count comes from
                // ColsCount and the vertical one from the number of rows.
                var settings = new PlayerSettings
                {
                    PreloaderText = ExportProfile.PreloaderText,
                    AutoLoad = ExportProfile.AutoLoad,
                    AutoPlay = ExportProfile.AutoPlay,
                    PlayOnClick = ExportProfile.PlayOnClick,
                    Reverse = ExportProfile.Reverse,
                    RotationSpeed = ExportProfile.RotationSpeed,
                    HorizontalFramesCount = PhotoSet.ColsCount,
                    VerticalFramesCount = PhotoSet.Rows.Count,
                    ZoomLevels = zoomLevels
                };
                // The title is HTML-encoded for the page text. The frames folder name is
                // URL-escaped because it is used as a relative path, so "a b" becomes "a%20b". The
                // settings JSON is inserted unchanged.
                var page = ReadPlayerResource("index.html")
                    .Replace("{{title}}", System.Net.WebUtility.HtmlEncode(ExportProfile.ImageName))
                    .Replace("{{frames}}", Uri.EscapeDataString(ExportProfile.ImageName))
                    .Replace("{{settings}}", JsonConvert.SerializeObject(settings));
                // Overwrites a page that already exists.
                _fileSystem.File.WriteAllText(GetPageFile().FullName, page);
                _fileSystem.File.WriteAllText(_fileSystem.Path.Combine(targetDir.FullName, PlayerScriptName), ReadPlayerResource(PlayerScriptName));

                // Sent only after both the page and the script have been written.
                await _notificationService.ShowExportCompleted(GetPageFile().FullName).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // If the cleanup also fails, both exceptions are thrown together. Otherwise
                // "throw;" rethrows the export error with its stack trace intact.
                try
                {
                    CleanupAlreadyExistingItem();
                }
                catch (Exception eCleanup)
                {
                    throw new AggregateException(e, eCleanup);
                }

                throw;
            }
        }

        /// <summary>
        /// player.js is not part of the check; only the page or the frames directory counts.
        /// </summary>
        protected override bool CheckExportedItemAlreadyExists()
        {
            return GetPageFile().Exists || GetFramesDirectory().Exists;
        }

        protected override void CleanupAlreadyExistingItem()
        {
            // The frames directory is deleted recursively. player.js is left in place.
            GetPageFile().DeleteIfExists();
            GetFramesDirectory().DeleteIfExists(true);
        }

        private void ExportFrame(PhotoSetImage image, int row, int column, int[] zoomLevels)
        {
            // Checked once per frame, before it loads. A frame that has already started still
            // writes all of its zoom levels.
            if (CancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Uses the original file when the image has one, otherwise the raw file.
            var fileName = image.HasOriginalImage ? image.OriginalFileName : image.RawFileName;
            var imageFile = _projectsLocationProviderService.GetProjectFile(PhotoSet.Project.Location, fileName);
            // Loaded as 8-bit colour. FilterBase.ApplyInPlace throws for any Mat type that a
            // filter doesn't support, and WatermarkFilter accepts only CV_8UC3.
            using var mat = new Mat(imageFile.FullName, ImreadModes.Color);
            mat.RotateFlip(image.Rotation, image.IsFlippedVertically);
            // Filters run in list order on the same Mat. Filters that leave the pixels alone do
            // nothing here.
            foreach (var filter in PhotoSet.Project.ImageFilters)
            {
                filter.ApplyInPlace(mat);
            }

            foreach (var zoomLevel in zoomLevels)
            {
                // Several workers may create the same zoom folder at once. Creating a directory
                // that already exists doesn't fail.
                var zoomDirectory = _fileSystem.Path.Combine(GetFramesDirectory().FullName, zoomLevel.ToString());
                _fileSystem.Directory.CreateDirectory(zoomDirectory);
                // Zoom scales the requested box: 1920x1080 at level 50 gives 960x540, and at level
                // 150 gives 2880x1620.
                using var frame = mat.GetResizedImageKeepAspectRatio(
                    Convert.ToInt32(ExportProfile.ResolutionX * zoomLevel / 100d),
                    Convert.ToInt32(ExportProfile.ResolutionY * zoomLevel / 100d));
                frame.SaveImage(_fileSystem.Path.Combine(zoomDirectory, $"{row}_{column}.jpg"),
                    new ImageEncodingParam(ImwriteFlags.JpegQuality, ExportProfile.JpegQuality));
            }

            // Reported once per image, after all of its zoom levels. Frames skipped because of a
            // cancel are not reported.
            ReportFinishImage();
        }

        private static string ReadPlayerResource(string name)
        {
            using var stream = typeof(ExportHtmlPlayerBackgroundProcess).Assembly.GetManifestResourceStream("HtmlPlayer." + name);
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// With Create, the export goes into a folder named after the image inside the root
        /// directory. The frames then end up in root/name/name.
        /// </summary>
        private IDirectoryInfo GetTargetDirectory()
        {
            return _fileSystem.DirectoryInfo.FromDirectoryName(
                ExportProfile.ShouldCreateSubdirectory == SubdirectoryCreationOption.Create
                    ? _fileSystem.Path.Combine(ExportProfile.RootDirectoryPath, ExportProfile.ImageName)
                    : ExportProfile.RootDirectoryPath);
        }

        private IFileInfo GetPageFile()
        {
            // The page is <target>/<ImageName>.html.
            return _fileSystem.FileInfo.FromFileName(_fileSystem.Path.Combine(GetTargetDirectory().FullName, ExportProfile.ImageName + ".html"));
        }

        private IDirectoryInfo GetFramesDirectory()
        {
            // The frames folder sits beside the page and shares its name without the extension.
            return _fileSystem.DirectoryInfo.FromDirectoryName(_fileSystem.Path.Combine(GetTargetDirectory().FullName, ExportProfile.ImageName));
        }
    }
}

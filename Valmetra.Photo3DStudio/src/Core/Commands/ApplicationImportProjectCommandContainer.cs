namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System;
    using System.IO;
    using System.IO.Abstractions;
    using System.Linq;
    using System.Threading.Tasks;
    using Catel;
    using Catel.IoC;
    using Catel.Logging;
    using Catel.MVVM;
    using Catel.Services;
    using Import.Models;
    using Models;
    using Orc.ProjectManagement;
    using Serilog;
    using Services;
    using Services.Interfaces;
    using Services.ProjectManagement.Interfaces;

    /// <summary>
    /// Handles ribbon import project button clicked.
    /// </summary>
    internal class ApplicationImportProjectCommandContainer : CommandContainerBase
    {
        #region Fields
        /// <summary>
        /// Instance of <see cref="IOpenFileService"/>.
        /// </summary>
        private readonly IOpenFileService _openFileService;

        /// <summary>
        /// Instance of <see cref="IProjectFactoryService"/>.
        /// </summary>
        private readonly IProjectFactoryService _projectFactoryService;

        /// <summary>
        /// Instance of <see cref="IFileSystem"/>.
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Instance of <see cref="IMessageService"/>.
        /// </summary>
        private readonly IMessageService _messageService;

        /// <summary>
        /// Instance of <see cref="IApplicationConfigurationProviderService"/>.
        /// </summary>
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;

        /// <summary>
        /// Instance of <see cref="IProjectManager"/>.
        /// </summary>
        private readonly IProjectManager _projectManager;

        /// <summary>
        /// Instance of Import frames background process factory.
        /// </summary>
        private readonly ImportProjectBackgroundProcess.Factory _importProjectBackgroundProcessFactory;

        /// <summary>
        /// Instance of <see cref="ILanguageService"/>.
        /// </summary>
        private readonly ILanguageService _languageService;

        /// <summary>
        /// Instance of <see cref="IFileNamesParserService"/>.
        /// </summary>
        private readonly IFileNamesParserService _fileNamesParserService;
        #endregion

        #region Constructors

        /// <summary>
        /// Handles import project command.
        /// </summary>
        /// <param name="commandManager">Command manager.</param>
        /// <param name="openFileService">Instance of <see cref="IOpenFileService"/> service.</param>
        /// <param name="projectFactoryService">Instance of <see cref="IProjectFactoryService"/>.</param>
        /// <param name="fileSystem">Instance of <see cref="IFileSystem"/>.</param>
        /// <param name="messageService">Instance of <see cref="IMessageService"/> service.</param>
        /// <param name="applicationConfigurationProviderService">Instance of <see cref="IApplicationConfigurationProviderService"/> service.</param>
        /// <param name="projectManager">Instance of <see cref="IProjectManager"/> service.</param>
        /// <param name="importProjectBackgroundProcessFactory">Instance of <see cref="ImportProjectBackgroundProcess.Factory"/> service.</param>
        /// <param name="languageService">Instance of <see cref="ILanguageService"/> service.</param>
        /// <param name="fileNamesParserService">Instance of <see cref="IFileNamesParserService"/> service.</param>
        public ApplicationImportProjectCommandContainer(ICommandManager commandManager, IOpenFileService openFileService
            , IProjectFactoryService projectFactoryService, IFileSystem fileSystem, IMessageService messageService
            , IApplicationConfigurationProviderService applicationConfigurationProviderService
            , IProjectManager projectManager
            , ImportProjectBackgroundProcess.Factory importProjectBackgroundProcessFactory
            , ILanguageService languageService
            , IFileNamesParserService fileNamesParserService)
            : base(Commands.Application.ImportProject, commandManager)
        {
            _openFileService = openFileService;
            _projectFactoryService = projectFactoryService;
            _fileSystem = fileSystem;
            _messageService = messageService;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _projectManager = projectManager;
            _importProjectBackgroundProcessFactory = importProjectBackgroundProcessFactory;
            _languageService = languageService;
            _fileNamesParserService = fileNamesParserService;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds an open-file filter such as "Image or video files (*.jpg, *.png)|*.jpg;*.png"
        /// from the formats jpg and png: the label uses commas and the pattern uses semicolons.
        /// </summary>
        private static string GetOpenFileDialogString(string[] formats)
        {
            string formatFilenameTemplates = string.Join(", ", formats.Select(f => "*." + f)
                .ToArray());

            string formatFilters = string.Join(";", formats.Select(f => "*." + f)
                .ToArray());

            return $"Image or video files ({formatFilenameTemplates})|{formatFilters}";
        }

        /// <inheritdoc />
        protected override async Task ExecuteAsync(object? parameter)
        {
            // Formats are split on bare commas, so any spaces in the configured list become part
            // of the extensions.
            var openFileDialogResult = await _openFileService.DetermineFileAsync(new DetermineOpenFileContext() 
                    { AllowMultiSelect = true, Filter = GetOpenFileDialogString(_applicationConfigurationProviderService.Configuration.CommaSeparatedVideoAndImageFormats.Split(new[] { ',' }))}).ConfigureAwait(false);
            if (openFileDialogResult.Result && openFileDialogResult.FileNames?.Length > 0)
            {
                var filenames = openFileDialogResult.FileNames;
                // With several files selected, the sorted paths are used as they are; the masks
                // are only generated when a single file is picked.
                var fileNameMasks = filenames.OrderBy(x => x).ToArray();

                // Picking one file lets the parser expand it into the masks of its whole sequence
                // using the configured name patterns.
                if (filenames.Count() == 1)
                {
                    fileNameMasks = _fileNamesParserService
                        .GenerateMasksFromSingleFileName(filenames.First(), _applicationConfigurationProviderService.Configuration.FileNameFormatPatterns)
                        .ToArray();
                }

                // An entry is skipped when its folder is missing; existence of the file itself is
                // not checked here.
                var importFailedFiles = fileNameMasks
                    .Select(x => _fileSystem.FileInfo.FromFileName(x))
                    .Where(x => x.Directory is null || x.Directory.Exists == false)
                    .ToArray();

                if (importFailedFiles.Length > 0)
                {
                    // All missing folders are reported in one warning, one per line, and the
                    // import goes on with whatever is left.
                    await _messageService.ShowWarningAsync(string.Join(Environment.NewLine, 
                        importFailedFiles.Select(file => $"{_languageService.GetString("Folder")} {file.Directory?.FullName} {_languageService.GetString("not found. Skip import.")}"))).ConfigureAwait(false);
                }

                var fileNameMasksForImport = fileNameMasks
                    .Except(importFailedFiles.Select(x => x.FullName))
                    .ToArray();

                // If any selected file is .avi or .mp4, the whole selection is imported as video
                // using the raw file names, so the masks and folder checks do not apply. The
                // comparison ignores case, so ".MP4" also matches.
                if (filenames.Any(x => string.Equals(Path.GetExtension(x), ".avi", StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetExtension(x), ".mp4", StringComparison.OrdinalIgnoreCase)))
                {
                    await _projectFactoryService.InitializeExistingVideoFilesProjectAsync(filenames).ConfigureAwait(false);
                }
                else
                {
                    var fileNamesParsingResults = _fileNamesParserService.ParseFiles(fileNameMasksForImport);
                    // First() throws if every mask was dropped because of a missing folder, which
                    // leaves nothing to parse.
                    var firstParsed = fileNamesParsingResults.First();
                    // Files that share the first result's template, type, folder and base name (or
                    // a numeric base within 0.001) form one time-interval group that builds the
                    // matrix.
                    var timeIntervalFileNamesParsingResultGroups = fileNamesParsingResults
                        .Where(x => x.TemplateIndex == firstParsed.TemplateIndex
                            && x.TypeDescriptionIndex == firstParsed.TypeDescriptionIndex
                            && x.Directory!.FullName == firstParsed.Directory!.FullName
                            && (x.BaseFilename.Equals(firstParsed.BaseFilename, StringComparison.InvariantCultureIgnoreCase) ||
                                Math.Abs(x.NumericReferenceBaseFilename - firstParsed.NumericReferenceBaseFilename) < 0.001));

                    // The remaining results are grouped by folder, with one multi-row photo set
                    // per directory.
                    var multiRowPhotoSets = fileNamesParsingResults
                        .Except(timeIntervalFileNamesParsingResultGroups)
                        .GroupBy(x => x.Directory!.FullName)
                        .ToArray();

                    IFileInfo[,] matrix = ImportProjectHelper.BuildMatrix(timeIntervalFileNamesParsingResultGroups);
                    var projectInfo = new ProjectInfo(matrix, multiRowPhotoSets);
                    await _projectFactoryService.InitializeExistingPhotoSetFilesProjectFromStructureAsync(projectInfo).ConfigureAwait(false);
                }
            }
        }
        #endregion
    }
}

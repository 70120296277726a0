/*
 * Turns image paths or wildcard masks into series of files laid out as a grid, based on the
 * numbers in their file names. Name formats come from configuration as ';'-separated regular
 * expressions whose numbered groups mark the frame numbers. ParseFile matches each file against
 * these formats and strips the captured numbers to form a base name. ParseFiles groups files by
 * format, file type, folder and base name, and GetNamesArray lays out each group from the last two
 * numbers in its names. The resulting row, column and status are written back onto each parsing
 * info.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Valmetra.Photo3DStudio.Import.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using System.Text.RegularExpressions;

namespace Valmetra.Photo3DStudio.Services
{
    internal class FileNamesParserService : IFileNamesParserService
    {
        private readonly Regex _numbersRegex = new Regex(@"\d+", RegexOptions.Compiled);
        private readonly IFileSystem _fileSystem;
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;

        public FileNamesParserService(IFileSystem fileSystem, IApplicationConfigurationProviderService applicationConfigurationProviderService)
        {
            _fileSystem = fileSystem;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
        }

        /// <summary>
        /// The numbers that the first matching name format captures become wildcards, e.g.
        /// "shoe_02_15.jpg" gives "shoe_*_*.jpg"; a name that no format matches stays as it is.
        /// </summary>
        public IEnumerable<string> GenerateMasksFromSingleFileName(string filePath, string fileNameFormatPatterns)
        {
            var name = Path.GetFileNameWithoutExtension(filePath);
            // Formats are tried in configured order, and the first one that matches is used.
            var match = GetPatterns(fileNameFormatPatterns).Select(p => p.Match(name)).FirstOrDefault(m => m.Success);
            if (match is null)
            {
                // A name that no format matches comes back unchanged as a single path, which
                // ParseFiles then treats as one plain file.
                return new[] { filePath };
            }

            return new[] { Path.Combine(Path.GetDirectoryName(filePath)!, ReplaceNumbers(match, name, "*") + Path.GetExtension(filePath)) };
        }

        /// <summary>
        /// Finds the files of each mask (a plain path is taken as it is) and lays every series, the
        /// files of one format, type, folder and base name, out in a grid with GetNamesArray.
        /// </summary>
        public FileNameParsingInfo[] ParseFiles(string[] fileNameMasks)
        {
            var patterns = GetPatterns(_applicationConfigurationProviderService.Configuration.FileNameFormatPatterns);
            var infos = new List<FileNameParsingInfo>();
            foreach (var mask in fileNameMasks)
            {
                var maskName = Path.GetFileName(mask);
                // Only the file-name part is checked for '*' and '?'; wildcards in folder names
                // are not expanded.
                var isMask = maskName.IndexOfAny(new[] { '*', '?' }) >= 0;
                var files = isMask ? _fileSystem.Directory.GetFiles(Path.GetDirectoryName(mask)!, maskName) : new[] { mask };
                foreach (var file in files)
                {
                    var info = ParseFile(_fileSystem.FileInfo.FromFileName(file), patterns);
                    // A wildcard also finds names that no format describes, such as "shoe_02_15 (copy).jpg".
                    if (!isMask || info.TemplateIndex >= 0)
                    {
                        infos.Add(info);
                    }
                }
            }

            // A file reached through two masks is kept only once, as its first occurrence.
            infos = infos.DistinctBy(i => i.File.FullName).ToList();
            // Base names are compared case-insensitively. Files that no format matches share
            // TemplateIndex -1, so each groups only with files of the same type and folder whose
            // full name without extension is the same.
            foreach (var series in infos.GroupBy(i => (i.TemplateIndex, i.TypeDescriptionIndex, i.Directory?.FullName, i.BaseFilename.ToUpperInvariant())))
            {
                var seriesByPath = series.ToDictionary(i => i.File.FullName);
                // Every info in a series gets the series status, including when the layout failed.
                var namesArray = GetNamesArray(seriesByPath.Keys.ToArray());
                foreach (var info in series)
                {
                    info.Status = namesArray.Status;
                }

                // On failure Rows and Cols are 0, so this loop is skipped and Row and Column are
                // left untouched.
                for (var row = 0; row < namesArray.Rows; row++)
                {
                    for (var col = 0; col < namesArray.Cols; col++)
                    {
                        var info = seriesByPath[namesArray.GroupedFiles![row, col]];
                        info.Row = row;
                        info.Column = col;
                    }
                }
            }

            return infos.ToArray();
        }

        private static FileNameParsingInfo ParseFile(IFileInfo file, Regex[] patterns)
        {
            var name = Path.GetFileNameWithoutExtension(file.Name);
            // The index is -1 when the lowercased extension, without its dot, is not one of the
            // import extensions.
            var typeDescriptionIndex = Array.IndexOf(ImportProjectBackgroundProcess.AllExtensions, file.Extension.TrimStart('.').ToLowerInvariant());
            var templateIndex = Array.FindIndex(patterns, p => p.IsMatch(name));
            // Example: a format capturing "02" and "15" in "shoe_02_15" gives the base name
            // "shoe__", which all frames of that shoot share.
            var baseFilename = templateIndex < 0 ? name : ReplaceNumbers(patterns[templateIndex].Match(name), name, string.Empty);
            // A base name that is itself a number, such as "12.5", gives that value; anything else
            // gives NaN.
            var numericReference = double.TryParse(baseFilename, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : double.NaN;

            return new FileNameParsingInfo(file, templateIndex, typeDescriptionIndex, baseFilename, numericReference);
        }

        /// <summary>
        /// Patterns are regular expressions separated by ';'; their numbered groups are the frame numbers.
        /// </summary>
        private static Regex[] GetPatterns(string fileNameFormatPatterns)
        {
            // Empty segments, such as one left by a trailing ';', are skipped, and the patterns
            // match case-insensitively.
            return fileNameFormatPatterns.Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => new Regex(p, RegexOptions.IgnoreCase))
                .ToArray();
        }

        private static string ReplaceNumbers(Match match, string name, string replacement)
        {
            // Only successful groups with numeric names count, and group 0, the whole match, is
            // skipped; groups with text names stay in the name.
            var numbers = match.Groups.Cast<Group>().Skip(1)
                .Where(g => g.Success && int.TryParse(g.Name, out _))
                .OrderByDescending(g => g.Index);
            foreach (var number in numbers)
            {
                name = name.Remove(number.Index, number.Length).Insert(number.Index, replacement);
            }

            return name;
        }

        public FileNamesParsingResult GetNamesArray(string[] filePaths)
        {
            // Files are grouped by how many digit runs their file name contains, extension
            // included; for example, "shoe_02_15.jpg" has 2.
            List<IGrouping<int, string>> numbersNumberGroup =
                        filePaths.GroupBy(path => _numbersRegex.Matches(Path.GetFileName(path)).Count).ToList();
            
            if (numbersNumberGroup.Count > 1)
            {
                // Mixed counts, such as "a1.jpg" together with "a1_2.jpg", cannot share a layout.
                return new FileNamesParsingResult(FileNamesParsingStatus.FilenamesNumbersCountDiffers);
            }
            
            // filePaths must not be empty, because First throws on an empty sequence.
            IGrouping<int, string> grouping = numbersNumberGroup.First();
            if (grouping.Key == 0)
            {
                // With no numbers, the files form one row in string sort order.
                return new FileNamesParsingResult(CreateOneRow(filePaths), FileNamesParsingStatus.Success);
            }
            
            if (grouping.Key == 1)
            {
                // With a single number, the files form one row ordered by that number.
                return new FileNamesParsingResult(CreateOneRow(filePaths, true), FileNamesParsingStatus.Success);
            }
            
            List<Tuple<long, long, string>> numbersTuplesList = new List<Tuple<long, long, string>>();
            foreach (string file in filePaths)
            {
                MatchCollection numbersMatches = _numbersRegex.Matches(Path.GetFileName(file));
                // With three or more numbers, only the last two count: the second to last is the
                // row and the last is the column.
                long row = long.Parse(numbersMatches[numbersMatches.Count - 2].Value);
                long col = long.Parse(numbersMatches[numbersMatches.Count - 1].Value);
                
                numbersTuplesList.Add(Tuple.Create(row, col, file));
            }

            long[] rowsNumberSequence = numbersTuplesList.Select(t => t.Item1).Distinct().ToArray();
            long[] columnsNumberSequence = numbersTuplesList.Select(t => t.Item2).Distinct().ToArray();

            // If every file shares its row number, the row is ordered by the last number; if every
            // file shares its column number, it is ordered by the second to last.
            if ((rowsNumberSequence.Length <= 1 || columnsNumberSequence.Length <= 1))
            {
                return new FileNamesParsingResult(CreateOneRow(filePaths, rowsNumberSequence.Length <= 1), FileNamesParsingStatus.Success);
            }

            foreach (long r in rowsNumberSequence)
            {
                long[] rowSeq = numbersTuplesList.Where(i => i.Item1 == r)
                    .Select(i => i.Item2)
                    .ToArray();

                // Each row must have as many distinct columns as there are distinct columns and the
                // same minimum and maximum.
                if (rowSeq.Length != columnsNumberSequence.Length ||
                    rowSeq.Distinct().Count() != rowSeq.Length ||
                    rowSeq.Min() != columnsNumberSequence.Min() ||
                    rowSeq.Max() != columnsNumberSequence.Max())
                {
                    // Example: row 1 with columns {1, 2, 3} and row 2 with columns {1, 2} fails
                    // here because row 2 is short.
                    return new FileNamesParsingResult(FileNamesParsingStatus.RowsLengthDiffers);
                }
            }

            bool isRowsSequenceShorter = false;
            long[] rowsIndexes;
            long[] colsIndexes;
            // The longer of the two number sequences always becomes the columns, and ties are
            // transposed. Example: 5 distinct row numbers by 3 column numbers gives a 3x5 grid
            // whose rows are keyed by the last number.
            if (rowsNumberSequence.Length >= columnsNumberSequence.Length)
            {
                rowsIndexes = columnsNumberSequence;
                colsIndexes = rowsNumberSequence;
            }
            else
            {
                rowsIndexes = rowsNumberSequence;
                colsIndexes = columnsNumberSequence;
                isRowsSequenceShorter = true;
            }

            // Rows and columns are ordered by numeric value, not by first appearance.
            Array.Sort(rowsIndexes);
            Array.Sort(colsIndexes);

            var groupedFiles = new string[rowsIndexes.Length, colsIndexes.Length];
            for (var i = 0; i < rowsIndexes.Length; i++)
            {
                for (var j = 0; j < colsIndexes.Length; j++)
                {
                    // isRowsSequenceShorter picks which tuple field matches the grid row, so the
                    // transpose chosen above is applied consistently.
                    groupedFiles[i, j] = isRowsSequenceShorter
                        ? numbersTuplesList.Find(tuple => tuple.Item1 == rowsIndexes[i] && tuple.Item2 == colsIndexes[j])
                            .Item3
                        : numbersTuplesList.Find(tuple => tuple.Item2 == rowsIndexes[i] && tuple.Item1 == colsIndexes[j])
                            .Item3;
                }
            }

            return new FileNamesParsingResult(groupedFiles, FileNamesParsingStatus.Success);
        }

        private string[,] CreateOneRow(string[] fileNames)
        {
            var result = new string[1, fileNames.Length];
            // This sorts the caller's array in place.
            Array.Sort(fileNames);
            for (var i = 0; i < fileNames.Length; i++)
            {
                result[0, i] = fileNames[i];
            }

            return result;
        }

        private string[,] CreateOneRow(string[] fileNames, bool firstIsConstant)
        {
            var result = new string[1, fileNames.Length];

            List<Tuple<long, string>> numbersTuplesList = new List<Tuple<long, string>>();
            foreach (string file in fileNames)
            {
                MatchCollection numbersMatches = _numbersRegex.Matches(Path.GetFileName(file));
                // When firstIsConstant is set, the last number varies and orders the row;
                // otherwise the second to last number does. A name with a single number always
                // takes that number.
                long row = firstIsConstant ? long.Parse(numbersMatches[numbersMatches.Count - 1].Value) : long.Parse(numbersMatches[numbersMatches.Count - 2].Value);
                
                numbersTuplesList.Add(Tuple.Create(row, file));
            }

            numbersTuplesList.Sort((t1, t2) => t1.Item1.CompareTo(t2.Item1));
            
            for (int i = 0; i < numbersTuplesList.Count; i++)
            {
                result[0, i] = numbersTuplesList[i].Item2;
            }
            return result;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valmetra.Photo3DStudio.Services.Interfaces;
using System.Text.RegularExpressions;

namespace Valmetra.Photo3DStudio.Services
{
    internal class FileNamesParserService : IFileNamesParserService
    {
        private readonly Regex _re = new Regex(@"\d+", RegexOptions.Compiled);

        public FileNamesParsingResult GetNamesArray(string[] filePaths)
        {
            // Groups files by how many digit runs their names contain; the grid is built only when
            // every name has the same count.
            List<IGrouping<int, string>> numbersNumberGroup =
                        filePaths.GroupBy(path => _re.Matches(Path.GetFileName(path)).Count).ToList();
            
            if (numbersNumberGroup.Count > 1)
            {
                return new FileNamesParsingResult(FileNamesParsingStatus.FilenamesNumbersCountDiffers);
            }
            
            // First throws on an empty filePaths array, because there are then no groups.
            IGrouping<int, string> grouping = numbersNumberGroup.First();
            if (grouping.Key == 0)
            {
                // Names without numbers are ordered by an ordinal sort of their full paths, and
                // the caller's array is sorted in place.
                return new FileNamesParsingResult(CreateOneRow(filePaths), FileNamesParsingStatus.Success);
            }
            
            // With a single number, CreateOneRow reads the last match, which is that same number.
            if (grouping.Key == 1)
            {
                return new FileNamesParsingResult(CreateOneRow(filePaths, true), FileNamesParsingStatus.Success);
            }
            
            List<Tuple<int, int, string>> numbersTuplesList = new List<Tuple<int, int, string>>();
            foreach (string file in filePaths)
            {
                MatchCollection numbersMatches = _re.Matches(Path.GetFileName(file));
                // Only the last two numbers count, e.g. "set2_cam3_05.jpg" gives row 3 and column
                // 5.
                int row = int.Parse(numbersMatches[numbersMatches.Count - 2].Value);
                int col = int.Parse(numbersMatches[numbersMatches.Count - 1].Value);
                
                numbersTuplesList.Add(Tuple.Create(row, col, file));
            }

            int[] rowsNumberSequence = numbersTuplesList.Select(t => t.Item1).Distinct().ToArray();
            int[] columnsNumberSequence = numbersTuplesList.Select(t => t.Item2).Distinct().ToArray();

            // A single distinct row or column falls back to one row ordered by the number that
            // varies.
            if ((rowsNumberSequence.Length <= 1 || columnsNumberSequence.Length <= 1))
            {
                return new FileNamesParsingResult(CreateOneRow(filePaths, rowsNumberSequence.Length <= 1), FileNamesParsingStatus.Success);
            }

            foreach (int r in rowsNumberSequence)
            {
                int[] rowSeq = numbersTuplesList.Where(i => i.Item1 == r)
                    .Select(i => i.Item2)
                    .ToArray();

                // Each row must have as many columns as there are distinct columns and the same
                // minimum and maximum; duplicate row and column pairs can still pass this test.
                if (rowSeq.Length != columnsNumberSequence.Length ||
                    rowSeq.Min() != columnsNumberSequence.Min() ||
                    rowSeq.Max() != columnsNumberSequence.Max())
                {
                    return new FileNamesParsingResult(FileNamesParsingStatus.RowsLengthDiffers);
                }
            }

            bool rowsArraysLengthIsBigger = false;
            int[] rowsIndexes;
            int[] colsIndexes;
            // The shorter dimension becomes the grid rows, so the result is never taller than it
            // is wide; for example, 4 row numbers and 2 column numbers give a 2x4 grid.
            if (rowsNumberSequence.Length >= columnsNumberSequence.Length)
            {
                rowsIndexes = columnsNumberSequence;
                colsIndexes = rowsNumberSequence;
            }
            else
            {
                rowsIndexes = rowsNumberSequence;
                colsIndexes = columnsNumberSequence;
                rowsArraysLengthIsBigger = true;
            }

            Array.Sort(rowsIndexes);
            Array.Sort(colsIndexes);

            var groupedFiles = new string[rowsIndexes.Length, colsIndexes.Length];
            for (var i = 0; i < rowsIndexes.Length; i++)
            {
                for (var j = 0; j < colsIndexes.Length; j++)
                {
                    groupedFiles[i, j] = rowsArraysLengthIsBigger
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
            Array.Sort(fileNames);
            for (var i = 0; i < fileNames.Length; i++)
            {
                result[0, i] = fileNames[i];
            }

            return result;
        }

        /// <summary>
        /// The flag chooses the last number when true and the one before it when false; files with
        /// equal numbers keep no fixed order, because List.Sort is not stable.
        /// </summary>
        private string[,] CreateOneRow(string[] fileNames, bool firstIsConstant)
        {
            var result = new string[1, fileNames.Length];

            List<Tuple<int, string>> numbersTuplesList = new List<Tuple<int, string>>();
            foreach (string file in fileNames)
            {
                MatchCollection numbersMatches = _re.Matches(Path.GetFileName(file));
                int row = firstIsConstant ? int.Parse(numbersMatches[numbersMatches.Count - 1].Value) : int.Parse(numbersMatches[numbersMatches.Count - 2].Value);
                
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

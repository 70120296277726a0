/*
 * Scans every .xaml file under a source root for catel:LanguageBinding markup. It writes each
 * extracted string as a GetString("...") line into a generated .cs text file under
 * Resources/Localization, so that gettext extraction tools which parse C# also pick up XAML
 * strings. The predefined strings are written first, followed by the matches of each file in
 * order. Each match line carries the file name, a 1-based line number and the trimmed XAML line as
 * a trailing comment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Valmetra.Photo3DStudio.Services.Localization
{
    public static class XamlLanguageBindingsGettextGenerator
    {
        /// <summary>
        /// Captures the text between single quotes when quotes are present, and otherwise
        /// everything up to the first closing brace. For example, {catel:LanguageBinding 'Save
        /// file'} yields Save file, and {catel:LanguageBinding Save} yields Save. Because the dot
        /// does not match a newline, a binding split across lines is not found.
        /// </summary>
        private static readonly Regex LanguageBindingRegex = new Regex(@"(\{catel:LanguageBinding)(\s*)(('(?<LocalizableString>.*?)')|(?<LocalizableString>.*?))\}");

        /// <summary>
        /// Compared against the bare file name, so a file with one of these names is skipped in any
        /// directory.
        /// </summary>
        private static readonly IReadOnlyList<string> ExcludedFilenames = new[]
        {
            "CustomAboutWindow.xaml",
            "CustomKeyboardMappingsCustomizationView.xaml"
        };

        private static readonly IEnumerable<string> PredefinedLocalizableStrings = new[]
        {
            "OK",
            "Cancel"
        };

        public static void GenerateSourceFile(DirectoryInfo sourcesRootPath)
        {
            var xamlFiles = sourcesRootPath
                .EnumerateFiles("*.xaml", SearchOption.AllDirectories)
                .Where(file => !ExcludedFilenames.Contains(file.Name));

            // Creates or overwrites the output file. The Resources/Localization directory must
            // already exist.
            using var outputStream = new StreamWriter(Path.Combine(sourcesRootPath.FullName, "Resources", "Localization", "LocalizationGeneratedContent.cs"));

            outputStream.WriteLine("// Auto generated file with strings extracted from language bindings in .xaml files");
            outputStream.WriteLine("// Used to make localization files generation from Poedit work with xaml");
            outputStream.WriteLine("// Not that lines below are not valid C# code and should not be compiled");
            outputStream.WriteLine();

            foreach (var predefinedString in PredefinedLocalizableStrings)
            {
                outputStream.WriteLine($"GetString(\"{predefinedString}\"); // Predefined");
            }

            foreach (var xamlFile in xamlFiles)
            {
                var fileLines = File.ReadAllLines(xamlFile.FullName);

                // Joined so the regex runs over the whole file. The separate lines are kept to
                // locate each match afterwards.
                var fileContent = string.Join(Environment.NewLine, fileLines);

                foreach (Match match in LanguageBindingRegex.Matches(fileContent))
                {
                    // Turns the XML line-feed entity into a \n escape, so the emitted string
                    // literal keeps the line break.
                    var localizableString = match.Groups["LocalizableString"].Value.Replace("&#x0a;", "\\n");

                    // Reports the first line that contains the matched text. Repeated identical
                    // bindings in one file therefore all show the line of the first one.
                    var lineNumber = Array.FindIndex(fileLines, line => line.Contains(match.Value));

                    var xamlLine = fileLines[lineNumber].Trim();

                    outputStream.WriteLine($"GetString(\"{localizableString}\"); // {xamlFile.Name}:{lineNumber + 1}    \"{xamlLine}\"");
                }
            }
        }
    }
}

namespace Valmetra.Photo3DStudio.Utility.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        ///     Returns null if the provided string is null, an Empty string or a Whitespace string, the string itself
        ///     otherwise.
        /// </summary>
        /// <param name="str">The string to check.</param>
        public static string? NullOrWhitespaceAsNull(this string str)
        {
            // Lets callers treat "", "   " and null alike, e.g. in a null-coalescing expression.
            return !string.IsNullOrWhiteSpace(str) ? str : null;
        }
    }
}

namespace Sellaza.Epayment.DotNetExtensions
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// True when the text holds at least one character that is not white space.
        /// </summary>
        public static bool IsVisible(string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }
    }
}

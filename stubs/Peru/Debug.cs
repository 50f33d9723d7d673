// Replacement for the maker's base framework (Peru): debug output.
namespace Peru
{
    /// <summary>
    /// Writes to the attached debugger's output.
    /// </summary>
    public static class Debug
    {
        /// <summary>Writes a line.</summary>
        public static void WriteLine(string text)
        {
            global::System.Diagnostics.Debug.WriteLine(text);
        }
    }
}

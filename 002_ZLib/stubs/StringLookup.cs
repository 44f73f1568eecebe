// Stand-in for the code's hidden string table (StringLookup.Messages). The real table is not
// decoded or rebuilt here: every lookup returns the same neutral placeholder, never null, so
// callers can concatenate it and search in it.
namespace StringLookup
{
    internal static class Messages
    {
        internal const string Placeholder = "[text]";

        internal static string GetString(int id)
        {
            return Placeholder;
        }

        internal static string UIKKu3Vv8(int id)
        {
            return Placeholder;
        }
    }
}

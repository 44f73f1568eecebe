// Stand-in for the hidden string table that SharpZipLib's BZip2 helper reads
// (c.UWFeKZ1pHUIgrbC4DC.q8tOrrTfr). Nothing is decoded: every lookup returns the same neutral
// placeholder.
namespace c
{
    internal static class UWFeKZ1pHUIgrbC4DC
    {
        internal static string q8tOrrTfr(int id)
        {
            return "[text]";
        }
    }
}

// Stand-in for the outside string table that hides this code's strings (Global's caption and
// resource name, OleObjectInserter's GUIDs). It neither holds nor decodes them: each id gives a
// placeholder that names it.
namespace ResourceStrings
{
    public static class StringTable
    {
        public static string GetString(int id)
        {
            return "[string " + id + "]";
        }
    }
}

// Stand-in for the program's hidden string table, which is not part of the source
// and is not decoded: each text is a placeholder made from its id alone.
namespace l
{
    public static class Strings
    {
        public static string jg(int id)
        {
            return "#" + id;
        }
    }
}

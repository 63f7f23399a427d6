/*
 * Names three body kinds; RequestOptions keeps one, String by default.
 */
namespace App.Http
{
    public enum BodyType
    {
        String,
        Byte,
        FilePath
    }
}

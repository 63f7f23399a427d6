/*
 * Two content modes, String and Byte; RequestOptions defaults to String.
 */
namespace App.Http
{
    public enum ContentMode
    {
        String,
        Byte
    }
}

/*
 * Two cookie modes, String and CookieCollection; RequestOptions uses String.
 */
namespace App.Http
{
    public enum CookieMode
    {
        String,
        CookieCollection
    }
}

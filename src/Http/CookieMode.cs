namespace i
{
    public enum CookieMode
    {
        String,
        CookieCollection
    }
}

namespace g
{
    public enum BodyType
    {
        String,
        Byte,
        FilePath
    }
}

namespace h
{
    public enum ContentMode
    {
        String,
        Byte
    }
}

//JSON keys shared by the server's records.
public static class Key
{
    public const string Id = "Id";
}

//The storage folders of DataStorage.GetFilePath.
public enum FilePath
{
    Basic,
    Boost,
    Cache,
    Image,
    Log,
    Minigames,
    Modified,
    Prize,
    Resource
}

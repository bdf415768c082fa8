/// <summary>
/// The build targets, named as in the config XML.
/// </summary>
public enum MagicBuildTarget
{
    Android,
    WebPlayer,
    WebPlayerStreamed
}

public enum MagicPlatform
{
    Android,
    Web
}

public enum ServerType
{
    Game
}

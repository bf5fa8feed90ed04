/// <summary>
/// Shared constants: line separators for splitting text and server replies, number format strings,
/// scene build indexes that other code compares against the active or loaded scene, and the URL
/// prefixes and encoded space that ConvertNameToURL uses when a bundle name goes into a web
/// address.
/// </summary>
public static class HelperConsts {
    public static readonly string[] BREAK = new string[] {"\r\n", "\n", "\r"};
    public static readonly string[] OFFLINE_BREAK = new string[] {"\r\n", "\n", "\r", ";"};
    public static readonly string[] PHP_BREAK = new string[] {"<br>"};

    // string parsing
    public const string FORMAT_F0 = "F0";
    public const string FORMAT_F2 = "F2";

    // scene setting indexes
    public const int TITLE_SCENE = 0;
    public const int STARTUP_SCENE = 1;
    public const int SELECT_SCENE = 2;
    public const int GAMEPLAY_SCENE = 3;
    public const int SERVICE_SCENE = 4;
    public const int TRANSITION_SCENE = 5;
    public const int CALIBRATION_SCENE = 6;
    public const int ARCADE_LOGIN_SCENE = 7;

    public const string SECURE_WEB_PREFIX = "https://";
    public const string WEB_PREFIX = "http://";

    public const string SPACE = " ";
    public const string WEB_SPACE = "%20";

    public const string SPLIT_LOBBY = "***";
}

using UnityEngine;

public static class FileLog
{
                           /// <summary>
                           /// Accepts any string, null included, and does nothing with it.
                           /// </summary>
                           public static void Add (string input)
    {
    }
}

/*
 * Turns a list of strings, floats or ints into one log string with each item on its own line,
 * prefixed by its zero-based index. The result always starts with a newline, so ["a","b"] becomes
 * "\n0) a\n1) b\n" and an empty list becomes "\n". The three overloads share the same loop.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugLogUtils
{
    public static string ListToItemizedString(List<string> list)
    {
        string finalString = "\n";
        for (int i = 0; i < list.Count; i++)
        {
            finalString += string.Format("{0}) {1}\n", i, list[i]);
        }


        return finalString;
    }

    public static string ListToItemizedString(List<float> list)
    {
        string finalString = "\n";
        for (int i = 0; i < list.Count; i++)
        {
            finalString += string.Format("{0}) {1}\n", i, list[i]);
        }


        return finalString;
    }
    public static string ListToItemizedString(List<int> list)
    {
        string finalString = "\n";
        for (int i = 0; i < list.Count; i++)
        {
            finalString += string.Format("{0}) {1}\n", i, list[i]);
        }


        return finalString;
    }
}

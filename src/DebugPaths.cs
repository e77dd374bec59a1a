/*
 * Fixed locations for logs, debug saves, dxdiag output and the zipped player data, computed once
 * per run.
 */
using UnityEngine;

public class DebugPaths
{
    public static string logFolder = Application.persistentDataPath + "/logs";
    public static string debugSavesFolder = Application.persistentDataPath + "/Debug";
    public static string dxDiagFileLocation = logFolder + "/dxDiag/dxdiag.txt";
    public static string zipLogFile = Application.temporaryCachePath + "/playerData.zip";
}

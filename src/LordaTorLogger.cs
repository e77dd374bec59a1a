/*
 * File logger for Unity log messages. Init creates a timestamped log file, prunes old ones and
 * hooks Application.logMessageReceived. HandleLog formats each entry and hands it to a native
 * write function.
 */
using UnityEngine;
using System.IO;
using FS = System.IO.Directory;
using System.Text;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;

public static class LordaTorLogger
{
	/// <summary>
	/// Writes through a native library entry point rather than managed file IO.
	/// </summary>
	[DllImport( "NA_Logger", EntryPoint = "WriteLogMessage" )]
	static extern bool WriteLogMessage( string filename, string msg );

	public static string logLocation = Application.persistentDataPath + "/logs/";

	/// <summary>
	/// Until Init runs, the target is output.log in the log folder.
	/// </summary>
	public static string fileName = logLocation + "output.log";
	public static float logTime;
	private static int rotationLimit = 5;

	public static void Init()
	{
		try
		{
			IOUtil.CheckPathAndCreate( logLocation );
			// The zero-padded, largest-unit-first timestamp makes name order match time order.
			fileName = logLocation + "outputlog_" + DateTime.UtcNow.ToString( "yyyy.MM.dd_HH.mm.ss" ) + ".log";

			List<string> logs = new List<string>( FS.GetFiles( logLocation, "outputlog_*.log", SearchOption.TopDirectoryOnly ) );
			// A descending sort puts the newest files first.
			logs.Sort( ( a, b ) =>
			{
				return -1* a.CompareTo( b );
			} );
			// Keeps the newest five existing logs and deletes the rest; the new file is not
			// written yet, so it is not among them.
			if( logs.Count > rotationLimit )
			{
				for( int i = rotationLimit; i < logs.Count; ++i )
				{
					IOUtil.DeleteFile( logs[i] );
				}
			}
		}
		catch { }

		// Subscribes even if the rotation above failed, because its errors are swallowed.
		Application.logMessageReceived += HandleLog;
	}

	static void HandleLog( string message, string stackTrace, LogType type )
	{
		StringBuilder sb = StringUtil.SharedStringBuilder;

		switch( type )
		{
			case LogType.Error:
				sb.Append( "ERROR " );
				// For errors, the trace Unity supplied is replaced by the current managed stack.
				stackTrace = Environment.StackTrace;
				break;
			case LogType.Log:
				sb.Append( "INFO " );
				break;
			case LogType.Warning:
				sb.Append( "WARNING " );
				break;
			case LogType.Exception:
				sb.Append( "EXCEPTION " );
				break;
			default:
				sb.Append( type.ToString() ); sb.Append( " " );
				break;
		}

		sb.Append( message );
		if( !string.IsNullOrEmpty( stackTrace ) )
		{
			sb.Append( "\n" );
			sb.Append( stackTrace );
		}

		WriteLogMessage( fileName, sb.ToString() );
	}
}

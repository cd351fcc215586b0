/*
 * Static logging entry points on a singleton component. Only LogError acts: it reports the message
 * to Bugsnag as an InvalidOperationException. The other methods take a message and return at once.
 */
using System;
using UnityEngine;

[AddComponentMenu( "Scripts/System/Debug/sysDebugMenu" )]
public class sysDebugMenu : sysMonoSingleton<sysDebugMenu> {
    //============================================================================================================
    public static void Log( string log ) {
    }

    public static void LogGreen( string log ) {
    }

    public static void LogBreak( string log ) {
    }

    public static void LogWarning( string log ) {
    }

    public static void LogStart( string log ) {
    }

    public static void LogEnd( string log ) {
    }

    public static void LogError( string log ) {
        LogError( log, true );
    }

    public static void LogError( string log, bool bugsnag ) {
        // Nothing is sent when the caller passes false or Bugsnag is not valid; the one-argument
        // overload always asks for sending.
        if ( bugsnag && Bugsnag.isValid ) {
            Bugsnag.Notify( new InvalidOperationException( log ) );
        }
    }
}
//============================================================================================================
//end.

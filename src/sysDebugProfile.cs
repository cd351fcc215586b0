/*
 * Static profiling hooks keyed by a string id, in plain and Reg forms, with Clear, Start and End
 * calls. Every body is empty, so calls return at once and no timing state is kept between a Start
 * and its End.
 */
using UnityEngine;

//============================================================================================================
public class sysDebugProfile : MonoBehaviour {
    //============================================================================================================
    public static void ProfileClear() {
    }

    /// <summary>
    /// Takes an id like the other calls but, like the parameterless overload, does nothing with it.
    /// </summary>
    public static void ProfileClear( string id ) {
    }

    //------------------------------------------------------------------------------------------------------------
    public static void ProfileStart( string id ) {
    }

    public static void ProfileEnd( string id ) {
    }

    public static void RegProfileClear() {
    }

    public static void RegProfileClear( string id ) {
    }

    public static void RegProfileStart( string id ) {
    }

    public static void RegProfileEnd( string id ) {
    }
}
//============================================================================================================
//end.

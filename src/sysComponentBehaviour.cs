/*
 * A MonoBehaviour whose Add attaches a sysJsonBehaviour, built from a JSON dictionary, to its own
 * GameObject; it also exposes a public string list that Unity serializes with the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu( "Scripts/System/Common/sysComponentBehaviour" )]
public class sysComponentBehaviour : MonoBehaviour {
    //------------------------------------------------------------------------------------------------------------
    public List<string> m_Components = new List<string>();

    //============================================================================================================
    public sysJsonBehaviour Add( IDictionary json ) {
        // Returns whatever sysJsonBehaviour.AddComponent returns, with this component's GameObject
        // as the target.
        return sysJsonBehaviour.AddComponent( this.gameObject, json );
    }
}
//============================================================================================================
//end.

using UnityEngine;

/**
 * 剣ボス.
 */
[AddComponentMenu("Scripts/Objects/Chara/Boss/NormalBoss/appCharaBossSword")]
public class appCharaBossSword : appCharaBossNormalBase
{
}

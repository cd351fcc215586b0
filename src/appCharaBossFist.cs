using UnityEngine;

/**
 * こぶしボス.
 */
[AddComponentMenu("Scripts/Objects/Chara/Boss/NormalBoss/appCharaBossFist")]
public class appCharaBossFist : appCharaBossNormalBase
{
}

using UnityEngine;

/**
 * とりボス.
 */
[AddComponentMenu("Scripts/Objects/Chara/Boss/NormalBoss/appCharaBossLance")]
public class appCharaBossLance : appCharaBossNormalBase
{
}

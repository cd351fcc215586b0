using UnityEngine;

/**
 * 魔法ボス.
 */
[AddComponentMenu("Scripts/Objects/Chara/Boss/NormalBoss/appCharaBossMagic")]
public class appCharaBossMagic : appCharaBossNormalBase
{
}

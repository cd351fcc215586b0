using UnityEngine;

/**
 * 弓ボス.
 */
[AddComponentMenu("Scripts/Objects/Chara/Boss/NormalBoss/appCharaBossBow")]
public class appCharaBossBow : appCharaBossNormalBase
{
}

/*
 * Bomb gimmick holding two public flags. appGimmick.CreateProjectile keeps the base projectile for
 * this type.
 */
using UnityEngine;

/// <summary>
/// 爆弾ギミック
///   タイマーが切れるまではボスの壁にも当たる。撃ち出しが終わったかを持ちます
/// </summary>
[AddComponentMenu("Scripts/Objects/Gimmick/appGimmickBomb")]
public class appGimmickBomb : appGimmick
{
	public bool isProjectileEnd = false;
	public bool isTimerDead = false;
}

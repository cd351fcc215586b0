/*
 * Holds the tuning values for the gauge ball's motion, element counts and camera shakes as a
 * component on a prefab, which the controller loads in Initialize. Values serialized on the prefab
 * override the defaults set here.
 */
using UnityEngine;

public class appEnergyBombMoveCurve : MonoBehaviour
{
	public const int PARAM_NUM = 3;

	/// <summary>
	/// By default the curve rises from 0 at time 0 to 1 at time 1.
	/// </summary>
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f, 0.0f, 1.0f), new Keyframe(1.0f, 1.0f, 1.0f, 0.0f)); 
	public float fireMoveTime = 1.5f; // 発射移動時間
	public float touchShakePow = 0.3f; // タッチ時の揺れ
	/// <summary>
	/// Five small/large count pairs by default.
	/// </summary>
	public ElementNum[] generateElementNum = {new ElementNum(1, 1), new ElementNum(2, 1), new ElementNum(3, 1), new ElementNum(4, 2), new ElementNum(5, 3)}; // 大小要素生成数
	public long[] attrParam = { 39123464, 39123464, 39123464, 39123465, 39123465, 39123464 };
	public Shake[] shakeParams = {new Shake(sysShaker.Type.RANDOM), new Shake(sysShaker.Type.SHAKE), new Shake(sysShaker.Type.SPRING)}; // カメラ揺れ


	/// <summary> カメラ揺れ </summary>
	[System.Serializable]
	public class Shake
	{
		public enum Direction { NONE, DIR_X, DIR_Y, DIR_XY }

		public Direction direction;
		public float duration;
		public float power;
		public float hold;
		private sysShaker.Type shakeType;

		public Shake(sysShaker.Type type)
		{
			shakeType = type;
		}

		public bool IsEnable()
		{
			return (direction != Direction.NONE);
		}

		/// <summary>
		/// Sends one shake request with power on the chosen axes; NONE matches no case, so nothing
		/// is sent, which is also when IsEnable returns false.
		/// </summary>
		public void CameraShake()
		{
			switch (direction)
			{
				case Direction.DIR_X:
					appCameraOperator.instance.RequestShakeX(shakeType, Random.Range(-65535, 65535), duration, new Vector3(power,  0, 0), hold);
					break;
				case Direction.DIR_Y:
					appCameraOperator.instance.RequestShakeX(shakeType, Random.Range(-65535, 65535), duration, new Vector3(0, power, 0), hold);
					break;
				case Direction.DIR_XY:
					appCameraOperator.instance.RequestShakeX(shakeType, Random.Range(-65535, 65535), duration, new Vector3(power, power, 0), hold);
					break;
			}
		}
	}

	/// <summary> 大小要素の生成数テーブル </summary>
	[System.Serializable]
	public class ElementNum
	{
		public int smallNum;
		public int largeNum;

		public ElementNum(int small, int large)
		{
			smallNum = small;
			largeNum = large;
		}
	}
}

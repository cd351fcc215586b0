// Stands in for the NGUI UI kit: UIDrawCall, kept for its Clipping values (nothing is drawn).
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping
	{
		None = 0,
		SoftClip = 3,
		ConstrainButDontClip = 4,
	}
}

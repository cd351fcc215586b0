using UnityEngine;

/// <summary>
/// A particle part of a model or effect whose drawing can be turned off and on.
/// </summary>
[AddComponentMenu("Scripts/System/Effect/sysEffectParticle")]
public class sysEffectParticle : MonoBehaviour
{
	public void DrawEnable()
	{
		SetDraw(true);
	}

	public void DrawDisable()
	{
		SetDraw(false);
	}

	private void SetDraw(bool sw)
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		for(int i = 0; i < renderers.Length; i++)
		{
			renderers[i].enabled = sw;
		}
	}
}

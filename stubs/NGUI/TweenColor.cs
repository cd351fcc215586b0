// Stands in for the NGUI UI kit: TweenColor, tweening the colour of the object's widget.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	[System.NonSerialized] UIWidget mWidget;

	public UIWidget cachedWidget
	{
		get
		{
			if (mWidget == null)
			{
				mWidget = GetComponent<UIWidget>();
				if (mWidget == null) mWidget = GetComponentInChildren<UIWidget>();
			}
			return mWidget;
		}
	}

	public Color value
	{
		// Only a UIWidget is driven here; NGUI's TweenColor also tints a SpriteRenderer, renderer
		// material or Light.
		get { return cachedWidget != null ? cachedWidget.color : Color.black; }
		set { if (cachedWidget != null) cachedWidget.color = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	public override void SetStartToCurrentValue() { from = value; }
	public override void SetEndToCurrentValue() { to = value; }
}

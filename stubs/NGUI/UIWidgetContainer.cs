// Stands in for the NGUI UI kit: UIWidgetContainer, the base of buttons, grids and toggles.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

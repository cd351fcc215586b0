// Stand-in for UnityEngine.Font: a font asset that labels refer to; nothing is drawn.
namespace UnityEngine
{
	public class Font : Object
	{
	}
}

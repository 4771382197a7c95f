/*
 * Holds the GUI component groups set in the inspector. An editor context-menu action sizes each
 * component's rect to the pixel size of its first texture.
 */
using UnityEngine;

public class GUIComponentGroupData : MonoBehaviour
{
	public GUIMain.GUIComponentGroup[] _componentGroupdList;

	[ContextMenu("autoFillTextureSize")]
	void autoFillTextureSize()
	{
		for (int i = 0, imax = _componentGroupdList.Length; i < imax; ++i)
		{
			GUIMain.GUIComponentGroup componentGroup = _componentGroupdList[i];
			for (int ii = 0, iimax = componentGroup._guiComponentList.Length; ii < iimax; ++ii)
			{
				GUIMain.GUIComponent component = componentGroup._guiComponentList[ii];
				// Scalable and stretch textures keep their hand-set size. For example, a 64x32
				// first texture gives a rect of 64 by 32, and a component without a first texture
				// is left unchanged.
				switch (component._type)
				{
					case GUIMain.GUIComponent.ComponentType.SCALABLE_TEXTURE:
					case GUIMain.GUIComponent.ComponentType.STRETCH_TEXTURE:
						break;
					default:
						if (component._texture2DList.Length > 0 && component._texture2DList[0] != null)
						{
							component._rect.width = component._texture2DList[0].width;
							component._rect.height = component._texture2DList[0].height;
						}
						break;
				}
			}
		}
	}
}

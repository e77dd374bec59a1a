/*
 * Plain container subclass that adds no behavior of its own.
 */
using UnityEngine;

namespace UI
{
	public class UISprite : UIContainer
	{
		public UISprite ()
		{
		}
	}
}

/*
 * Inspector-set table of death animation frames nested by side, then kind, then rotation index,
 * plus a texture.
 */
using UnityEngine;


public class DeadSpritesBank : MonoBehaviour
{
	[System.Serializable]
	public class KindArray
	{
		public	AnimationFrame[]		rotationIndex				= null;
	};
	
	[System.Serializable]
	public class SideArray
	{
		public	KindArray[]				kind						= null;
	};
	
	public	SideArray[]					side						= null;
	public	Texture2D					texture						= null;
}

using UnityEngine;
using System;

/*
Use this if you want a bitmask field
*/

public class BitMaskAttribute : PropertyAttribute {

	/// <summary>
	/// Enum type whose flags the field's bits represent.
	/// </summary>
	public Type propType;
	public BitMaskAttribute(Type aType) {
		propType = aType;
	}
}

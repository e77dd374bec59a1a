/*
 * Serializable class holding a single float value.
 */
using System;

namespace GOAP.AI {
	[Serializable]
	public class PriorityHolder {
		public float value;
	}
}

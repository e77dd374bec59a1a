/*
 * Base for AI objectives; each subclass reports whether its condition currently holds.
 */
using UnityEngine;

namespace AIObjective
{
	public abstract class BaseObjective: MonoBehaviour
	{
		public abstract bool State { get; }

		public virtual void Init() { }
	}
}

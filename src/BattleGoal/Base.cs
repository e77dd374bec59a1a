/*
 * Abstract battle goal component exposing a completion flag, a display message and whether the
 * goal is hidden.
 */
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;

namespace BattleGoal
{
	public abstract class Base : MonoBehaviour
	{
		public abstract bool State { get; }

		public abstract string Message { get; }

		public virtual bool IsHidden
		{
			get
			{
				return false;
			}
		}
	}
}

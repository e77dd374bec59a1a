/*
 * Map camera singleton that either jumps to a point or glides toward it each frame. Every move
 * raises OnCameraChanged so screen-space markers can follow.
 */
using UnityEngine;

namespace GlobalMap
{
	public class CameraController : MonoBehaviourSingleton<CameraController>
	{
		/// <summary>
		/// Distance on z that the camera stays behind the focused point. Height is never changed.
		/// </summary>
		public float offset = 10;
		public float speed = 1.0f;

		public ParticleSystem particles;

		public event System.Action OnCameraChanged;

		private Vector3 targetPos;
		private bool isMoveAnimation;

		protected override void Awake()
		{
			base.Awake();
			targetPos = transform.position;
		}

		public Vector3 Position
		{
			// Direct placement cancels any glide in progress.
			set
			{
				transform.position = value;
				StopAnimation();
				if( OnCameraChanged != null )
					OnCameraChanged();
			}
			get
			{
				return transform.position;
			}
		}

		public void Focus( Vector3 position )
		{
			Position = new Vector3( position.x, transform.position.y, position.z - offset );
		}

		/// <summary>
		/// Sets the target only; Update does the moving.
		/// </summary>
		public void FocusAnimate( Vector3 position )
		{
			targetPos = new Vector3( position.x, transform.position.y, position.z - offset );
			isMoveAnimation = true;
		}

		public void StopAnimation()
		{
			isMoveAnimation = false;
		}

		void Update()
		{
			if( isMoveAnimation )
			{
				// Once closer than 0.001, it snaps through Position, which also stops the
				// animation.
				if( Vector3.Distance( transform.position, targetPos ) < 0.001f )
				{
					Position = targetPos;
				}
				else
				{
					// Moves a fraction deltaTime * speed of the remaining gap each frame. For
					// example, speed 1 at 0.02 s covers 2% per frame, slowing as it nears the
					// target.
					transform.position = Vector3.Lerp( transform.position, targetPos, Time.deltaTime * speed );
					if( OnCameraChanged != null )
						OnCameraChanged();
				}
			}
		}
	}
}

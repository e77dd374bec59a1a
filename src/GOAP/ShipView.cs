/*
 * After its model dies, sinks a ship by moving the model from its start point down by
 * floodingLevel over time, and stops the smoke effect once the ship is below height 10. Init must
 * run before ManualUpdate: it links model and view and fixes the start and target points from the
 * transform.
 */
using UnityEngine;

namespace GOAP
{
	public class ShipView : MonoBehaviour
	{
		public ModelConfig modelConfig;
		public ViewConfig viewConfig;

        [SerializeField] private ParticleSystem smokeParticle;

        private ShipModel model;


        private Vector3 startPos;
        private Vector3 targetPos;

        [SerializeField] private float floodingLevel = -50f;

        public void Init(ShipModel model)
        {
            this.model = model;
            model.shipView = this;
            targetPos = startPos = transform.position;
            // The default floodingLevel of -50 puts the sunk position 50 below the start.
            targetPos.y += floodingLevel;

			// A ship that is already dead and low at init gets no smoke.
			if(model.hp <= 0f && model.position.y < 10f)
			{
				smokeParticle.Stop();
			}
        }

		public void Kill()
		{

		}

		public void Destroy()
		{
		}

        public void ManualUpdate()
        {
            if (!model.IsAlive && model.progress < 1f)
            {
                // Progress grows by deltaTime/10000 per update, so it reaches 1 after deltaTime
                // sums to 10000; it may pass 1 on the last step, but Vector3.Lerp clamps it.
                model.progress += RuntimeVars.deltaTime * (1f/10000f);

                // Example: with floodingLevel -50 and progress 0.5, the ship is 25 below its
                // start.
                Vector3 newPos = Vector3.Lerp(startPos, targetPos, model.progress);

                model.Position = newPos;

                if(newPos.y < 10f && smokeParticle.isPlaying)
				{
                    smokeParticle.Stop();
                }
            }
        }

        [System.Serializable]
        public struct ModelConfig {
            public ESide side;
		    public float hp;
            public WeaponTemplate weapon;
            public string shipName;
            public float inputDamageModifier;
        }

        [System.Serializable]
        public struct ViewConfig {
            public Transform gunsLinePos;
            public float gunsSpacing;
        }
    }
}

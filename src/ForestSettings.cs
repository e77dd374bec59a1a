/*
 * A data-only component with densities for four forest types, tree shadow offset, scale and
 * transparency, and one list of tree variants per type. Each variant has textures, scale and tint
 * ranges and a probability.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForestSettings : MonoBehaviour {

	[System.Serializable]
	public class TreeDesc {
		public Texture2D texture;
		public Texture2D blendTexture;

		/// <summary>
		/// Hidden in the inspector and not assigned anywhere shown here.
		/// </summary>
		[HideInInspector]
		public float probabilityThreshold;

		/// <summary>
		/// Sets the same defaults as the field initializers.
		/// </summary>
		public TreeDesc() {
			minScale = 0.9f;
			maxScale = 1.1f;
			minTint = 0.8f;
			maxTint = 1f;
			probability = 1f;
		}

		public float minScale = 0.9f;
		public float maxScale = 1.1f;

		[Range(0f, 1f)]
		public float minTint = 0.8f;

		[Range(0f, 1f)]
		public float maxTint = 1f;

		[Range(0f, 1f)]
		public float probability = 1f;
	}

	public float shadowOffsetX = 0f;

	public float denseForestDensity = 0.3f;
	public float normalForestDensity = 0.2f;
	public float lightForestDensity = 0.1f;
	public float gardenForestDensity = 0.2f;

	public float shadowScaleX = 1f;
	public float shadowScaleY = 1f;

	[Range(0f, 1f)]
	public float treeShadowTranspFactor = 1f;

	public List<TreeDesc> garden = new List<TreeDesc>();
	public List<TreeDesc> lightForest = new List<TreeDesc>();
	public List<TreeDesc> normalForest = new List<TreeDesc>();
	public List<TreeDesc> denseForest = new List<TreeDesc>();
}

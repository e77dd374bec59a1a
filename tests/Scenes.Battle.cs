using UnityEngine;

static partial class Scenes
{
	/// <summary>A battle level's scene: a main camera, a flat terrain of one patch with its LOS object, and the
	/// SceneLoader with the level's prefabs, which starts the battle.</summary>
	public static SceneLoader BattleLevel()
	{
		var camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraController>();
		var los = new GameObject("LOS").AddComponent<LOS>();
		los.tileSize = 1f;
		los.binary = Resources.Load<TextAsset>("Terrain/FlatLOS");
		var terrain = new GameObject("Terrain");
		var patch = new GameObject("Patch_00_00");
		patch.transform.SetParent(terrain.transform);
		patch.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(1, 1) };
		var plane = new Mesh { vertices = new[] { new Vector3(-500, 0, -500), new Vector3(-500, 0, 500), new Vector3(500, 0, 500), new Vector3(500, 0, -500) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
		patch.AddComponent<MeshFilter>().sharedMesh = plane;
		patch.AddComponent<TerrainPatch>();
		new GameObject("mapsigns").transform.SetParent(terrain.transform);
		var go = new GameObject("SceneLoader");
		go.SetActive(false);
		var loader = go.AddComponent<SceneLoader>();
		loader.playerPreferencesPrefab = Resources.Load<GameObject>("Prefabs/Battle/PlayerPreferences");
		loader.unitPreferencesPrefab = Resources.Load<GameObject>("Prefabs/Battle/UnitPreferences");
		loader.terrainManagerPrefab = Resources.Load<GameObject>("Prefabs/Battle/TerrainManager");
		loader.unitManagerPrefab = Resources.Load<GameObject>("Prefabs/Battle/UnitManager");
		loader.shootEffectsPrefab = Resources.Load<GameObject>("Prefabs/Battle/ShootEffects");
		loader.screenShotPrefab = Resources.Load<GameObject>("Prefabs/Battle/ScreenShot");
		loader.lordaTorUI = Resources.Load<GameObject>("GUI/Prefabs/LordaTorUI");
		go.SetActive(true);
		return loader;
	}
}

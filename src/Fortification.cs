/*
 * Models a fortification in the battle scene: curves that, in the editor, become soldier
 * placeholder spots and, at runtime, become building blocks, a capture centre and per-frame damage
 * bookkeeping. UpdatePlaceholders turns the curves into stored placeholders. Init then needs those
 * placeholders and a Data record; it converts the placeholders to world offsets sorted from the
 * centre outward and builds the block meshes. Damage is gathered with DoDamage during a frame and
 * committed by ApplyDamage. HP and side visibility live in the nested Data class, which is copied
 * in and out and saved as a versioned binary record.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System;
using GOAP;
using System.IO;

public class Fortification : MonoBehaviour, IPointerDownHandler {
    [Header("Appearance")]
    [Range(1,5)]
    public int numOfRows = 1;
    /// <summary>
    /// offsetMin and offsetMax bound the random backward shift that UpdatePlaceholders gives every
    /// placeholder.
    /// </summary>
    public float offsetMin = 5f;
    public float offsetMax = 15f;
    /// <summary>
    /// Spacing between the front row of placeholders and each extra row behind it.
    /// </summary>
    [Range(1, 100f)]
    public float rowOffset = 5f;
    /// <summary>
    /// Distance along the curves between placeholders; recomputed from placeHoldersCount when
    /// autoFill is on, and otherwise used to compute that count.
    /// </summary>
    public float columnWidth = 5f;
    [Range(1,100)]
    public int placeHoldersCount = 10;

    public FortificationModifiers modifiers;
    public FortificationAppearance appearance;

    [HideInInspector]
    public List<Vector3> points = new List<Vector3>();
    [HideInInspector]
    public List<Curve> placeholdersCurves = new List<Curve>();
    [HideInInspector]
    public List<BuildingCurve> blocksCurves = new List<BuildingCurve>();

    [HideInInspector]
    public Placeholder[] placeholders;

    public ESide allowedSide = ESide.Any;
    public bool visibleToPlayer = true;

    [SerializeField]
    private EUnitKind[] kinds;

    /// <summary>
    /// Subtracted from the transform's yaw in Rotation.
    /// </summary>
    public float rotationCompensation;

    public GameObject frontBuildingBlock;

    public GameObject buildingBlock;

    public GameObject rearBuildingBlock;

    /// <summary>
    /// Starting HP copied into a new Data record.
    /// </summary>
    [SerializeField]
    private float baseHP = 3000;

    public float frontBlockWidth = 10f;

    public float buildingBlockWidth = 10f;

    public float rearBlockWidth = 10f;

    public float frontOffset = -10f;

    public float rearOffset = 10f;

    public float altitudeOffset = 15f;

    [Range(0f, 1f)]
    public float infantryShootFrequency;

    public bool autoFill = false;

    [Header("AI settings")]
    public AISettings aiSettings;

    [NonSerialized]
    public AISettings currentAISettings;

    /// <summary>
    /// World positions of the placeholders, filled in Init and kept index-aligned with placeholders
    /// by the sort there.
    /// </summary>
    [NonSerialized]
    public Vector2[] runtimeOffsets;

    [NonSerialized]
    public UnitModel assignedUnit;

    [NonSerialized]
    public UnitModel targetUnit;

    [NonSerialized]
    public GameObject rootObject;

    public Vector3 Center {
        get; private set;
    }
    public float MinDistToCapture {
        get; private set;
    }

    public UnitModel HightlightUnit {
        get; set;
    }

    public Vector3 Direction {
        get; private set;
    }

    /// <summary>
    /// Yaw of the transform minus rotationCompensation, since the two negations cancel. With a yaw
    /// of 90 and a compensation of 10, the result is an 80-degree turn about Y.
    /// </summary>
    public Quaternion Rotation {
        get {
            float angleY = -transform.rotation.eulerAngles.y;

            float angleCurrent = angleY + rotationCompensation;

            return Quaternion.Euler(0f, -angleCurrent, 0f);
        }
    }

    /// <summary>
    /// Saved state: HP and whether each side has spotted the fortification.
    /// </summary>
    public class Data {
        private const ushort VERSION = 0;

        public float hp;
        public bool isVisibleToSouth = false;
        public bool isVisibleToNorth = false;

        public Data(Fortification fortification) {
            hp = fortification.baseHP;
        }

        public Data(Data cloneObject) {
            hp = cloneObject.hp;
            isVisibleToSouth = cloneObject.isVisibleToSouth;
            isVisibleToNorth = cloneObject.isVisibleToNorth;
        }

        /// <summary>
        /// Reads a record written by Write: a version number first, then the fields. Only version 0
        /// is understood; any other version throws NotSupportedVersion.
        /// </summary>
        public Data(BinaryReader r) {
            ushort version = r.ReadUInt16();
            switch (version) {
                case 0:
                    LoadCurrent(r);
                    break;

                default:
                    throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
            }
        }

        /// <summary>
        /// Field order must match Write exactly: the float HP, then the south flag, then the north
        /// flag.
        /// </summary>
        void LoadCurrent(BinaryReader r) {
            hp = r.ReadSingle();
            isVisibleToSouth = r.ReadBoolean();
            isVisibleToNorth = r.ReadBoolean();
        }

        public void Write(BinaryWriter w) {
            w.Write(VERSION);

            w.Write(hp);
            w.Write(isVisibleToSouth);
            w.Write(isVisibleToNorth);
        }
    }

    public ESide Side {
        get {
            if (assignedUnit != null) {
                return assignedUnit.Side;
            } else {
                return ESide.Neutral;
            }
        }
    }

    public float Hp {
        get { return data.hp; }
    }

    /// <summary>
    /// A unit fits if its kind is listed, or if it is a skirmish unit on the player's side and the
    /// fortification accepts infantry.
    /// </summary>
    public bool IsSupported(UnitModel unit) {
        if (!IsSupported(unit.kind) && !(
            unit.kind == EUnitKind.Skirmish &&
            Array.IndexOf(kinds, EUnitKind.Infantry) >= 0 &&
            unit.side == RuntimeVars.playerSide)
        )
        { 
            return false;
        }

        return true;
    }

    public bool IsSupported(EUnitKind kind) {
        return Array.IndexOf(kinds, kind) >= 0;
    }

    /// <summary>
    /// Live state held privately; Init stores a copy and GetData hands out a copy, so outside code
    /// never shares this instance.
    /// </summary>
    Data data;

    /// <summary>
    /// Damage gathered during the current frame and not yet subtracted from HP.
    /// </summary>
    float frameDamage = 0f;

    FortificationHud hud;

    /// <summary>
    /// Render-manager key for the highlight material, obtained in Init and used by
    /// UpdateHighlights.
    /// </summary>
    int materialKey;

    public void DoDamage(
        float d,
        EAttackSide attackSide,
        EAttackType attackType,
        UnitModel attacker)
    {
        // Clamps the frame total so it never exceeds current HP. With 100 HP and 80 already
        // gathered, a hit of 50 counts as 20.
        if (frameDamage + d > data.hp) {
            d = data.hp - frameDamage;
        }
        frameDamage += d;
    }

    /// <summary>
    /// Commits the frame's damage to HP, floored at zero, and clears the accumulator; returns false
    /// when nothing was gathered.
    /// </summary>
    public bool ApplyDamage() {
        if (frameDamage <= 0f) {
            return false;
        }

        if (frameDamage > data.hp) {
            data.hp = 0;
        } else {
            data.hp -= frameDamage;
        }

        frameDamage = 0f;

        return true;
    }

    public bool ShowHUD {
        // Setting true creates the HUD on first use; setting false before a HUD exists does
        // nothing.
        set {
            if (value) {
                if (hud == null) {
                    InitHUD();
                }
            }

            if (hud != null) {
                hud.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// placeholders must not be null here, since its Length is read unconditionally. The incoming
    /// Data is copied, so the caller's record stays separate.
    /// </summary>
    public void Init(Data data) {
        LevelManager.objectsTracker.AddTrackedObject(this, name);

        materialKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(
            MonoBehaviourSingleton<UnitPreference>.instance.fortificationHighlihtMaterial,
            4000,
            "Fortification_Highlight");

        // Missing settings fall back to default assets loaded from Resources.
        if (modifiers == null) {
            modifiers = Resources.Load<FortificationModifiers>("Fortification/DefaultFortificationModifiers");
        }

        if (appearance == null) {
            appearance = Resources.Load<FortificationAppearance>("Fortification/DefaultFortificationAppearance");
        }

        var placeholdersCount = placeholders.Length;
        runtimeOffsets = new Vector2[placeholdersCount];
        var transform = base.transform;
        for (int i = 0; i < placeholdersCount; ++i) {
            runtimeOffsets[i] = transform.TransformPoint(placeholders[i].position.ConvertPos()).ConvertPos();
        }

        this.data = new Data(data);

        currentAISettings = aiSettings;

        // Center is the mean of the placeholder positions, and MinDistToCapture is the largest
        // distance from that mean scaled by minDistFactor. Placeholders at (0,0) and (10,0) give a
        // mean of (5,0) and a distance of 5.
        if (placeholdersCount > 0) {
            Vector2 offsetsSum = Vector2.zero;
            int i;
            for (i = 0; i < placeholdersCount; i++) {
                offsetsSum += placeholders[i].position;
            }

            offsetsSum *= 1f / placeholdersCount;

            float maxDist = 0;
            for (i = 0; i < placeholdersCount; ++i) {
                var d = (offsetsSum - placeholders[i].position).magnitude;

                if (d > maxDist) maxDist = d;

            }

            MinDistToCapture = maxDist * MonoBehaviourSingleton<UnitPreference>.instance.minDistFactor;

            Center = transform.TransformPoint(offsetsSum.ConvertPos());
        } else {
            Center = base.transform.position;
            MinDistToCapture = 0f;
        }

        // sort runtimeOffsets to correctly assign to soldiers
        Array.Sort(runtimeOffsets, placeholders, new PlaceholdersComparer(Center));

        Direction = Rotation * Vector3.forward;

        // BuildMesh only draws if InitBuildingMesh created the root object, which requires
        // buildingBlock to be assigned.
        InitBuildingMesh(false);

        BuildMesh();
    }



    public void InitHUD() {
        var hudObject = Instantiate(MonoBehaviourSingleton<UnitPreference>.instance.defaultFortificationHud);
        hudObject.SetParent(MonoBehaviourSingleton<BattleUIController>.instance.level0.fortificationsParent, false);

        hud = hudObject.GetComponent<FortificationHud>();

        hud.Init(this);
    }

    /// <summary>
    /// Removes only the HUD; Destroy also removes the block root and the fortification's own
    /// GameObject.
    /// </summary>
    public void Kill() {
        if (hud != null) {
            hud.Destroy();
            hud = null;
        }
    }

    public void Destroy() {
        if (rootObject != null) {
            Destroy(rootObject);
        }
        rootObject = null;

        if (hud != null) {
            hud.Destroy();
            hud = null;
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Creates the empty parent for building blocks; with forceInit, an existing parent and all its
    /// blocks are destroyed first. Nothing happens without a default buildingBlock.
    /// </summary>
    public void InitBuildingMesh(bool forceInit) {
        if (buildingBlock == null) {
            return;
        }

        if (rootObject == null || forceInit) {
            if (rootObject != null) {
                Destroy(rootObject);
            }

            rootObject = new GameObject(name);
        }
    }

    [Serializable]
    public class Curve {
        public List<Vector3> points;

    }

    [Serializable]
    public class BuildingCurve : Curve {
        public GameObject buildingBlock;
        public float blockWidth = 10f;
    }

    /// <summary>
    /// Walks every block curve and drops a block each time the walked length passes blockWidth,
    /// carrying the running length across segments and curves. With a width of 10 and segments of 6
    /// and 17, the first block lands 4 into the second segment, the next one 10 further on, and 3
    /// carries over.
    /// </summary>
    public void BuildMesh() {
        if (rootObject == null) {
            return;
        }

        float currentOffset = 0;

        for (int j = 0; j < blocksCurves.Count; ++j) {
            var curve = blocksCurves[j].points;
            // A curve's own block, and its width when positive, override the fortification-wide
            // defaults.
            var block = blocksCurves[j].buildingBlock ? blocksCurves[j].buildingBlock : buildingBlock;

            float blockWidth = blocksCurves[j].blockWidth > 0 ? blocksCurves[j].blockWidth : buildingBlockWidth;

            for (int i = 1; i < curve.Count; ++i) {
                var startPoint = curve[i - 1];
                var direction = curve[i] - startPoint;
                var length = direction.magnitude;
                currentOffset += length;

                // The test is strict, so a segment ending exactly on a multiple of the width gets
                // its block at the start of the next segment instead.
                if (currentOffset > blockWidth) {
                    var offset = blockWidth - (currentOffset - length);
                    var point = startPoint + direction.normalized * offset;
                    AddBlock(block, point);
                    currentOffset -= blockWidth;

                    while (currentOffset > blockWidth) {
                        currentOffset -= blockWidth;
                        point += blockWidth * direction.normalized;
                        AddBlock(block, point);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Block positions are local to the fortification; they are turned into world space and snapped
    /// to terrain height before the block is placed.
    /// </summary>
    void AddBlock(GameObject block, Vector3 position) {
        position = transform.TransformPoint(position);
        var frontTile = Instantiate(block);
        frontTile.transform.parent = rootObject.transform;

        RaycastUtil.AdjustHeight(ref position);
        frontTile.transform.position = position;

        var renderer = frontTile.GetComponent<Renderer>();

        // This changes the shared material, so every block using it gets the new render queue.
        if (renderer.sharedMaterial.HasProperty("_QueueOffset")) {
            var queueOffset = renderer.sharedMaterial.GetInt("_QueueOffset");
            renderer.sharedMaterial.renderQueue = renderer.sharedMaterial.shader.renderQueue + queueOffset;
        }

        // A block whose texture name matches a replacement's reference texture, ignoring case,
        // gets its own material copy with a random texture from that entry; later entries compare
        // against the new texture.
        for (int i = 0; i < appearance.replacements.Length; ++i) {
            var replacement = appearance.replacements[i];
            if (string.Equals(renderer.sharedMaterial.mainTexture.name,
                replacement.refTexture.name,
                StringComparison.CurrentCultureIgnoreCase))
            {
                var textures = replacement.textures;
                renderer.sharedMaterial = new Material(renderer.sharedMaterial) {
                    mainTexture = (Texture) textures[UnityEngine.Random.Range(0, textures.Length)]
                };
            }
        }
    }

    public void HighlightFlag() {
        if (hud != null) {
            hud.flagEffect.HighlightFlag();
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
        MonoBehaviourSingleton<GameInputController>.instance.OnPointerDown(eventData, null);
    }

    public void OnHudPointerDown(PointerEventData eventData) {
        // On a right click on an unheld fortification, the first selected unit that fits and can
        // fortify is sent to take it, and the event stops here. Any other click clears the
        // highlight and passes to the input controller.
        if (eventData.button == PointerEventData.InputButton.Right && assignedUnit == null) {
            var selUnits = MonoBehaviourSingleton<GameInputController>.instance.selectedUnits;
            var amount = selUnits.Count;
            for (int i = 0; i < amount; ++i) {
                var u = selUnits[i];
                if (IsSupported(u) && u.abilProps.fortify) {
                    Planner.instance.TakeFortification(this, u, true);

                    HighlightFlag();

                    return;
                }
            }
        }

        HightlightUnit = null;

        MonoBehaviourSingleton<GameInputController>.instance.OnPointerDown(eventData, null);
    }

    /// <summary>
    /// The total curve length L links count and spacing: spacing = rows × L / count. With 2 rows, L
    /// = 100 and 10 placeholders, the spacing is 20; without autoFill, a spacing of 5 gives a count
    /// of 40.
    /// </summary>
    public void UpdateAutoFillParams() {
        float sum = 0;
        for (int j = 0; j < placeholdersCurves.Count; ++j) {
            var curve = placeholdersCurves[j].points;
            for (int i = 1; i < curve.Count; ++i) {
                var length = (curve[i] - curve[i - 1]).magnitude;
                sum += length;
            }
        }

        if (autoFill) {
            columnWidth = numOfRows * sum / placeHoldersCount;
        } else {
            placeHoldersCount = (int)(numOfRows * sum / columnWidth);
        }
    }

    /// <summary>
    /// Rebuilds placeholders from the curves: each curve's first point, then a spot every
    /// columnWidth of walked length, with the leftover carried across curves as in BuildMesh.
    /// </summary>
    public void UpdatePlaceholders() {
        UpdateAutoFillParams();

        var phs = new List<Placeholder>();

        float currentOffset = 0;

        for (int j = 0; j < placeholdersCurves.Count; ++j) {
            var curve = placeholdersCurves[j].points;
            phs.Add(new Placeholder {
                position = curve[0].ConvertPos()
            });
            for (int i = 1; i < curve.Count; ++i) {
                var startPoint = curve[i - 1];
                var direction = curve[i] - startPoint;
                var length = direction.magnitude;
                currentOffset += length;

                if (currentOffset > columnWidth) {
                    var offset = columnWidth - (currentOffset - length);
                    var point = startPoint + direction.normalized * offset;
                    phs.Add(new Placeholder {
                        position = point.ConvertPos()
                    });
                    currentOffset -= columnWidth;

                    while (currentOffset > columnWidth) {
                        currentOffset -= columnWidth;
                        point += columnWidth * direction.normalized;
                        phs.Add(new Placeholder {
                            position = point.ConvertPos()
                        });
                    }
                }
            }
        }

        // The count is fixed before the loop, so the extra rows added here are not copied again.
        // Each front spot gets numOfRows - 1 more spots along -forward, rowOffset apart.
        var phsCount = phs.Count;
        for (int j = 0; j < phsCount; ++j) {
            for (int i = 0; i < numOfRows - 1; ++i) {
                var item = phs[j];
                var point = item.position.ConvertPos() - (i + 1) * Vector3.forward * rowOffset;
                phs.Add(new Placeholder {
                    position = point.ConvertPos()
                });
            }
        }


        // Every spot is then pushed back by a random distance between offsetMin and offsetMax, so
        // each rebuild gives different positions.
        for (int i = 0; i < phs.Count; ++i) {
            var ph = phs[i];
            var point = ph.position.ConvertPos() - Vector3.forward * UnityEngine.Random.Range(offsetMin, offsetMax);
            phs[i] = new Placeholder {
                position = point.ConvertPos()
            };
        }

        placeholders = phs.ToArray();
    }

    /// <summary>
    /// Orders points by squared distance to the centre, which gives the same order as true distance
    /// without a square root; the Vector3 constructor takes x and z. Array.Sort in Init applies it
    /// to runtimeOffsets and moves placeholders along with them, so both stay index-aligned with
    /// the nearest spots first.
    /// </summary>
    private class PlaceholdersComparer : IComparer<Vector2> {

        Vector2 center;

        public PlaceholdersComparer(Vector2 center) {
            this.center = center;
        }

        public PlaceholdersComparer(Vector3 center) {
            this.center = new Vector2(center.x, center.z);
        }

        public int Compare(Vector2 p1, Vector2 p2) {
            var d1 = (p1.x - center.x) * (p1.x - center.x) + (p1.y - center.y) * (p1.y - center.y);
            var d2 = (p2.x - center.x) * (p2.x - center.x) + (p2.y - center.y) * (p2.y - center.y);

            if (d1 == d2) return 0;
            if (d1 < d2) return -1;

            return 1;
        }
    }

    public Data GetData() {
        return new Data(data);
    }

    /// <summary>
    /// Marks the fortification as seen by a side once that side's table is true at the centre's
    /// cell, and returns true only when the player's side newly sees it. The flags never return to
    /// false, and once both are set the check is skipped.
    /// </summary>
    public bool UpdateVisibility(bool[] northTable, bool[] southTable) {
        if (data.isVisibleToSouth && data.isVisibleToNorth)
            return false;

        Vector2 pos2d = Center.ConvertPos();
        LOS los = MonoBehaviourSingleton<TerrainModifiersManager>.instance.los;
        float maxX = (pos2d.x - los.levelBoundsMinX) / los.sizeScale;
        float maxY = (pos2d.y - los.levelBoundsMinY) / los.sizeScale;
        int x = (int)maxX;
        int y = (int)maxY;
        // Grid cell from the level bounds and cell size. A centre of (250,130) with zero minimums,
        // sizeScale 10 and levelWidth 64 gives x 25, y 13 and index 25 + 13 × 64 = 857.
        int index = x + y * los.levelWidth;

        bool changedVisibleForPlayer = false;

        if (!data.isVisibleToSouth && southTable[index]) {
            data.isVisibleToSouth = true;
            if (RuntimeVars.playerSide == ESide.South) changedVisibleForPlayer = true;
        }
        if (!data.isVisibleToNorth && northTable[index]) {
            data.isVisibleToNorth = true;
            if (RuntimeVars.playerSide == ESide.North) changedVisibleForPlayer = true;
        }

        return changedVisibleForPlayer;
    }

    /// <summary>
    /// Draws the highlighted unit's dots on the placeholder spots. Any missing dependency is
    /// logged, the unit is detached from the fortification and the highlight is cleared, so the
    /// same failure is not repeated on the next call.
    /// </summary>
    public void UpdateHighlights() {
        var u = HightlightUnit;
        if (u != null) {
            var renderPos = RenderManager<TexturedDots>.instance;
            if (renderPos == null) {
                Debug.LogError($"renderPoos is null for fortification name = {name} / unit = {u}");
                u.Fortification = null;
                HightlightUnit = null;
                return;
            }

            if (u.view == null) {
                Debug.LogError($"view is null for fortification name = {name} / unit = {u}");
                u.Fortification = null;
                HightlightUnit = null;
                return;
            }

            if (placeholders == null) {
                Debug.LogError($"placeholders is null for fortification name = {name} / unit = {u}");
                u.Fortification = null;
                HightlightUnit = null;
                return;
            }
            // Allocates only as many slots as both the visible dots and the placeholders allow.
            var amount = Mathf.Min(u.view.amountOfVisible, placeholders.Length);
            var render = renderPos.AllocateRender(materialKey, amount);
            if (render == null) {
                Debug.LogError($"allocated render is null for fortification name = {name} / unit = {u}");
                u.Fortification = null;
                HightlightUnit = null;
                return;
            }
            var idx = render.Allocate(amount);
            if (u.appearance == null) {
                Debug.LogError($"appearance is null for fortification name = {name} / unit = {u}");
                u.Fortification = null;
                HightlightUnit = null;
                return;
            }
            if (MonoBehaviourSingleton<UnitPreference>.instance == null) {
                Debug.LogError($"UnitPreferences is null for fortification name = {name} / unit = {u}");
                u.Fortification = null;
                HightlightUnit = null;
                return;
            }

            float[] param = GOAP.UnitView.GroundBillboardParams(u.appearance.hightlightSize.x, u.appearance.hightlightSize.y);
            Vector3 offset = u.appearance.highlightOffset;
            offset.y += 13 * MonoBehaviourSingleton<UnitPreference>.instance.shadowTerrainPlaneFactor;

            // The offset is rescaled by the terrain scale on x and z.
            offset.x = offset.x / TerrainController.instance.scaleX;
            offset.z = offset.z / TerrainController.instance.scaleY;

            var placeHoldersCount = (float)placeholders.Length;
            // Placeholders per living dot, at least 1: 30 spots for 10 dots gives 3.
            var recalc = placeHoldersCount / u.aliveDots;

            if (recalc < 1) recalc = 1;

            render.AddPlaceholders(runtimeOffsets, offset, param, idx, amount, recalc);
        }
    }

    [Serializable]
    public struct Placeholder {
        public Vector2 position;
    }

    [Serializable]
    public class AISettings {
        public float startTime = 0f;
        public float radius = 500f;
        /// <summary>
        /// Priority used in AI commander computations.
        /// Will be compared with targets priority to choose attack or hold action
        /// </summary>
        [Tooltip("Priority used in AI commander computations. Will be compared with targets priority to choose attack or hold action")]
        public float priority = 3f;
        /// <summary>
        /// Priority used in initialization step.
        /// Lines with the highest priority will be chosen first
        /// </summary>
        [Tooltip("Priority used in initialization step. Lines with the highest priority will be chosen first")]
        public float priorityToChoose = 4f;
        public float priorityRadius = 2000f;
        public float endTime = float.MaxValue;

        /// <summary>
        /// Repeats the field initializer defaults.
        /// </summary>
        public AISettings() {
            radius = 500f;
            priority = 3f;
            priorityToChoose = 4;
            priorityRadius = 2000f;
            startTime = 0;
            endTime = float.MaxValue;
        }

        /// <summary>
        /// Copies every field, so current settings can be changed without touching the source.
        /// </summary>
        public AISettings(AISettings src) {
            radius = src.radius;
            priority = src.priority;
            priorityToChoose = src.priorityToChoose;
            priorityRadius = src.priorityRadius;
            startTime = src.startTime;
            endTime = src.endTime;
        }
    }
}

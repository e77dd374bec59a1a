/*
 * Supply point that changes owner when only one side's units stand near it. While owned, it
 * refills the ammunition of that side's units within its radius from a finite pool kept in
 * SupplyData. SupplyManager calls UpdateStat with the elapsed time, and the HUD follows Activate
 * and Deactivate. It also exposes radii and priority to the AI through IObjectAI.
 */
using GOAP;
using GOAP.AI;
using UnityEngine;

namespace MapPoint
{
    public sealed class SupplyPoint : Point<SupplyPoint, SupplyData>, IObjectAI
    {
        /// <summary>
        /// Radius used both for the AI response area and for refilling units in UpdateStat;
        /// captureRadius serves only the AI capture-area test.
        /// </summary>
        [SerializeField]
        private float radius;

        [UnityEngine.Serialization.FormerlySerializedAs("radius")]
        [SerializeField]
        public float captureRadius;

        [SerializeField]
        private RectTransform hudPrefab;

        [SerializeField]
        private float maxSupplyCost;

        [SerializeField]
        private float supplyPerSecond;

        [SerializeField]
        private float priority;

        [SerializeField]
        private ESide startSide;

        [SerializeField]
        [HideInInspector]
        private string description;
        
        private SupplyPointHud hud;

        public float Priority
        {
            get
            {
                return this.priority;
            }
        }

        /// <summary>
        /// A saved battle restores state by GameObject name and falls back to fresh data; every
        /// other start mode begins with a full pool and the start side.
        /// </summary>
        public override void Init(EPointType type)
        {
            SupplyData data;
            if (RuntimeVars.startMode == EStartMode.SavedBattle)
            {
                data = RuntimeVars.savedGame.battle.supplyPointsManagerData.GetDataForPoint(base.name);
                if (data == null)
                {
                    data = new SupplyData(this);
                }
            }
            else
            {
                data = new SupplyData(this);
            }
            base.InitInternal(data);
        }

        public override void Destroy()
        {
            if (this.hud != null)
            {
                this.hud.Destroy();
            }
            base.Destroy();
        }
        
        public ESide Side
        {
            get
            {
                return this.data.currentSide;
            }
        }

        public ESide StartSide
        {
            get
            {
                return this.startSide;
            }
        }

        public float MaxSupplyCost
        {
            get
            {
                return this.maxSupplyCost;
            }
        }

        public float CurrentSupplyCost
        {
            get
            {
                return this.data.currentSupplyCost;
            }
        }

        #region IObjectAI members

        public bool ShowDebugAI
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public float ResponseAreaRadius
        {
            get
            {
                return this.radius;
            }
        }

        #endregion
        
        protected override void InitHud()
        {
            // Without a prefab, hud stays null, which ShowHud, HideHud and Destroy allow for.
            if (this.hudPrefab == null)
            {
                return;
            }
            RectTransform rectTransform = GameObject.Instantiate<RectTransform>(this.hudPrefab);
            rectTransform.SetParent(BattleUIController.instance.level0.boostPointsParent, false);
            this.hud = rectTransform.GetComponent<SupplyPointHud>();
            this.hud.Init(this);
        }
        
        internal override void Activate()
        {
            base.Activate();
            this.ShowHud();
        }

        internal override void Deactivate()
        {
            this.HideHud();
            base.Deactivate();
        }

        protected override void ShowHud()
        {
            if (this.hud != null)
            {
                this.hud.gameObject.SetActive(true);
            }
        }

        protected override void HideHud()
        {
            if (this.hud != null)
            {
                this.hud.gameObject.SetActive(false);
            }
        }
        
        public bool IsUnitInAIResponseArea(UnitModel unit)
        {
            return unit.InRange(this.position, this.radius);
        }

        public bool IsUnitInAICaptureArea(UnitModel unit)
        {
            return unit.InRange(this.position, this.captureRadius);
        }

        public string DebugName
        {
            get
            {
                return base.name;
            }
        }

        public float UserData { get; set; }
        
        internal override void UpdateColliders(UnitModel[] units, int unitsCount)
        {
            // ESide.MaxSize stands for no side yet, and for mixed sides once a second side
            // appears.
            ESide esideLoc = ESide.MaxSize;

            for (int i = 0; i < unitsCount; i++)
            {
                var unit = units[i];
                //Игнорируем, если в области видимости находится юнит другой стороны
                if (unit.IsValid && unit.InRange(position, 100))
                {
                    if(esideLoc == ESide.MaxSize)
                        esideLoc = unit.Side;
                    else
                        if (esideLoc != unit.Side)
                        {
                            esideLoc = ESide.MaxSize;
                            break;
                        }
                }
            }
            // Ownership changes only when every valid unit within 100 of the point shares one
            // side; with no such units, or with mixed sides, the owner stays as it was.
            if (esideLoc != ESide.MaxSize)
            {
                data.currentSide = esideLoc;
            }
        }

        public EGoalType GoalType { get { return EGoalType.BoostPoint; } }

        public void UpdateStat(float dLevelTime)
        {
            // Only a North or South owner hands out supply.
            if ((this.data.currentSide != ESide.North) &&
                (this.data.currentSide != ESide.South))
            {
                return;
            }
            UnitModel[] affectedUnits = MonoBehaviourSingleton<UnitManager>.instance.UnitsInRadius(this.Position.ConvertPos(), this.radius);
            
            // supplyCost is the per-weapon amount for this step; the pool pays it times
            // WeaponCount times ammunitionFireCost, while the unit gains it times
            // ammunitionFireCost.
            float supplyCost = this.supplyPerSecond * dLevelTime;
            int index = -1;
            // The loop stops at the first null entry of the returned array.
            while (affectedUnits[++index] != null)
            {
                UnitModel unit = affectedUnits[index];
                // Generals, supply units and units of the other side are skipped, as are units
                // whose ammunition is already full.
                if ((unit.Kind != EUnitKind.General) &&
                    (unit.Kind != EUnitKind.Supply) &&
                    (unit.Side == this.data.currentSide))
                {
                    float neccessaryAmmo = unit.ammunitionTotalCost - unit.ammunitionCurrentCost;
                    if (neccessaryAmmo > 0)
                    {
                        float resElement = supplyCost;
                        // Worked example: supplyPerSecond 2 and dLevelTime 0.5 give 1. With
                        // WeaponCount 10 and fireCost 3 that costs 30, so a pool of 12 scales it
                        // to 0.4. If the unit lacks only 0.6 ammunition, 0.4*3 = 1.2 is too much,
                        // so it drops to 0.2; the pool then loses 6 and the unit gains 0.6.
                        if ((resElement * unit.WeaponCount * unit.ammunitionFireCost) > this.data.currentSupplyCost)
                        {
                            resElement = this.data.currentSupplyCost / (unit.WeaponCount * unit.ammunitionFireCost);
                        }
                        if ((resElement * unit.ammunitionFireCost) > neccessaryAmmo)
                        {
                            resElement = neccessaryAmmo / unit.ammunitionFireCost;
                        }
                        // A non-positive share while the pool is still positive empties the pool
                        // outright instead of subtracting.
                        if ((this.data.currentSupplyCost > 0) && (resElement <= 0))
                        {
                            this.data.currentSupplyCost = 0;
                        }
                        else
                        {
                            this.data.currentSupplyCost -= resElement * unit.WeaponCount * unit.ammunitionFireCost;
                            unit.ammunitionCurrentCost += resElement * unit.ammunitionFireCost;
                        }
                    }
                }
            }
        }
        
        #region AI

        internal override bool IsValid
        {
            get
            {
                // Valid whenever the point lies inside the game field, whatever the mission
                // objectives are.
                return TerrainController.instance.InGameFieldBounds(this.position);
            }
        }
        
        Vector3 IObjectAI.Position { get { return Position; } }

        #endregion
    }
}

/*
 * Top-level controller of the brigade info screen. It keeps two copies of the brigade:
 * savedBrigade is the object passed to Init, and brigade is a clone that the sub-panels edit, so
 * edits can be dropped by calling Init again with savedBrigade. The State property shows at most
 * one of the four sub-state objects. Each time this object is enabled, State is reset to Stats and
 * the dismiss confirmation is hidden. Init must run before the stats state reads brigade data,
 * because it sets both copies and then initialises the stats state.
 */
using UnityEngine;

namespace UI.Camp2D.Army.BrigadeInfo {
    public class RootController : MonoBehaviour {
        public enum EState {
            None,
            Stats,
            Officer,
            Weapon,
            Info
        }

        [SerializeField]
        private Header header;

        public StatsState.RootController statsState;
        public OfficerState.RootController officerState;
        public WeaponState.RootController weaponState;

        [SerializeField]
        private InfoState.RootController infoState;

        [SerializeField]
        private DismissConfirmation dismissConfirmation;

        #region Members

        /// <summary>
        /// Working clone that the sub-panels change. It is not serialized, so Unity does not keep
        /// it.
        /// </summary>
        [System.NonSerialized]
        public BrigadeModelInitData brigade;

        /// <summary>
        /// The brigade exactly as passed to Init. Edits reach it only through the stats state's
        /// apply handler.
        /// </summary>
        [System.NonSerialized]
        public BrigadeModelInitData savedBrigade;

        private EState state;

        #endregion

        void OnEnable() {
            State = EState.Stats;
            dismissConfirmation.gameObject.SetActive(false);
        }


        /// <summary>
        /// The setter re-runs every SetActive call even when the value has not changed. Setting
        /// None and then Stats turns the stats object off and on, which makes its panels' OnEnable
        /// handlers run again. Any value outside the enum throws.
        /// </summary>
        public EState State {
            get { return state; }
            set {
                state = value;
                switch (state) {
                    case EState.None:
                        statsState.gameObject.SetActive(false);
                        officerState.gameObject.SetActive(false);
                        weaponState.gameObject.SetActive(false);
                        infoState.gameObject.SetActive(false);
                        break;
                    case EState.Stats:
                        statsState.gameObject.SetActive(true);
                        officerState.gameObject.SetActive(false);
                        weaponState.gameObject.SetActive(false);
                        infoState.gameObject.SetActive(false);
                        break;
                    case EState.Officer:
                        statsState.gameObject.SetActive(false);
                        officerState.gameObject.SetActive(true);
                        weaponState.gameObject.SetActive(false);
                        infoState.gameObject.SetActive(false);
                        break;
                    case EState.Weapon:
                        statsState.gameObject.SetActive(false);
                        officerState.gameObject.SetActive(false);
                        weaponState.gameObject.SetActive(true);
                        infoState.gameObject.SetActive(false);
                        break;
                    case EState.Info:
                        statsState.gameObject.SetActive(false);
                        officerState.gameObject.SetActive(false);
                        weaponState.gameObject.SetActive(false);
                        infoState.gameObject.SetActive(true);
                        break;
                    default: throw new System.Exception("Unknown state: " + state);
                }
            }
        }

        public void UpdateHeader() {
            header.UpdateContent();
        }

        /// <summary>
        /// Order matters: both copies are set before statsState.Init, because that call reads them
        /// back through this controller.
        /// </summary>
        public void Init(BrigadeModelInitData brigade) {
            savedBrigade = brigade;
            this.brigade = brigade.CloneBrigade();
            statsState.Init();
        }

        /// <summary>
        /// Only the stats and weapon states receive Destroy.
        /// </summary>
        public void Destroy() {
            statsState.Destroy();
            weaponState.Destroy();
        }

        public void ShowDismissConfirmation() {
            dismissConfirmation.gameObject.SetActive(true);
        }
    }
}

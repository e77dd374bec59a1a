/*
 * Career page root; its Destroy passes on to the header so the header's reputation subscription is
 * removed.
 */
using UnityEngine;
namespace UI.Camp2D.Career
{
    public class RootController : UIPage_Base
    {
        [SerializeField]
        private Header header;
        [SerializeField]
        private BattleStats battleStats;
        [SerializeField]
        private CommanderStats commanderStats;
        public void Destroy()
        {
            this.header.Destroy();
        }
    }
}

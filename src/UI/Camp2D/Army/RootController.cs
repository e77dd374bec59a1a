/*
 * Holds references to the army page's sub-panels. Destroy passes the call on to six of them,
 * including the fame shop, which uses it to drop its reputation listener.
 */
using UnityEngine;

namespace UI.Camp2D.Army {
	public class RootController : UIPage_Base {
		public CorpsList.RootController corpsList;
		public CorpsContent.RootController corpsContent;
		public BrigadeInfo.RootController brigadeInfo;
		public BrigadeNew.RootController brigadeNew;
		public CorpsInfo.RootController corpsInfo;
		public CorpsNew.RootController corpsNew;
		public DivisionInfo.RootController divisionInfo;
		public DivisionNew.RootController divisionNew;
		public FameShop.RootController fameShop;

		public void Destroy() {
			corpsList.Destroy();
			brigadeInfo.Destroy();
			brigadeNew.Destroy();
			corpsNew.Destroy();
			divisionNew.Destroy();
			fameShop.Destroy();
		}
	}
}

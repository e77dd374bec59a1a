/*
 * Builds the extra rewards shown after a battle from the campaign's delayed reward. It adds one
 * element per static reward of a known kind, one per delayed medal, and a captures element when
 * the captured soldiers convert to at least one recruit. Each element is a new copy of its prefab,
 * initialized at once; nothing is pooled or cleared, so every Init call adds more elements. The
 * no-reward marker shows only when nothing was added.
 */
using UnityEngine;

namespace UI.Camp2D.BattleReward {
	public class AdditionalReward : MonoBehaviour {
		[SerializeField] RectTransform weaponElementPrefab = null;
		[SerializeField] RectTransform officerElementPrefab = null;
		[SerializeField] RectTransform brigadeElementPrefab = null;
		[SerializeField] RectTransform capturesElementPrefab = null;
		[SerializeField] RectTransform medalElementPrefab = null;
		[SerializeField] RectTransform notificationElementPrefab = null;
		[SerializeField] GameObject noRewardGo = null;

		public void Init() {
			bool haveReward = false;

			var delayedReward = CampaignController.instance.delayedReward;
			var rewards = delayedReward.staticReward;
			int count = rewards.Count;
			for (int i = 0; i < count; i++) {
				var reward = rewards[i];
				// Kinds are matched by item type. A reward of any other type adds nothing and does
				// not count as a reward.
				if (reward.item is RewardItem.Weapon) {
					AddWeaponElement(reward);
					haveReward = true;
				} else if (reward.item is RewardItem.Officer) {
					AddOfficerElement(reward);
					haveReward = true;
				} else if (reward.item is RewardItem.Brigade) {
					AddBrigadeElement(reward);
					haveReward = true;
				} else if (reward.item is RewardItem.Medal) {
					AddMedalElement(((RewardItem.Medal)reward.item).medalTemplate);
					haveReward = true;
				} else if (reward.item is RewardItem.Notification) {
					AddNotificationElement(((RewardItem.Notification)reward.item).text);
					haveReward = true;
				}
			}

			count = delayedReward.medals.Count;
			for (int i = 0; i < count; i++) {
				AddMedalElement(delayedReward.medals[i]);
				haveReward = true;
			}

			// Recruits equal captured soldiers times the curve value at that count, capped at 1000
			// and rounded. For example, 50 captured with a curve value of 0.2 gives 10 and adds
			// the element, while 1 captured with 0.3 gives 0 and adds none. The element receives
			// the captured count, not the recruit count.
			if (Mathf.RoundToInt(Mathf.Min(delayedReward.capturedSoldiers * CampaignController.instance.CampSettings.capturesIntoRecruits.Evaluate(delayedReward.capturedSoldiers),1000)) > 0) {
				AddCapturesElement(delayedReward.capturedSoldiers);
				haveReward = true;
			}

			noRewardGo.SetActive(!haveReward);
		}

		WeaponElement AddWeaponElement(RewardSettings.BattleReward reward) {
			var rt = Instantiate(weaponElementPrefab);
			rt.SetParent(weaponElementPrefab.parent, false);
			var element = rt.GetComponent<WeaponElement>();
			element.Init(reward);
			element.gameObject.SetActive(true);
			return element;
		}

		OfficerElement AddOfficerElement(RewardSettings.BattleReward reward) {
			var rt = Instantiate(officerElementPrefab);
			rt.SetParent(officerElementPrefab.parent, false);
			var element = rt.GetComponent<OfficerElement>();
			element.Init(reward);
			element.gameObject.SetActive(true);
			return element;
		}

		MedalElement AddMedalElement(MedalTemplate medalTemplate) {
			var rt = Instantiate(medalElementPrefab);
			rt.SetParent(medalElementPrefab.parent, false);
			var element = rt.GetComponent<MedalElement>();
			element.Init(medalTemplate);
			element.gameObject.SetActive(true);
			return element;
		}

		BrigadeElement AddBrigadeElement(RewardSettings.BattleReward reward) {
			var rt = Instantiate(brigadeElementPrefab);
			rt.SetParent(brigadeElementPrefab.parent, false);
			var element = rt.GetComponent<BrigadeElement>();
			element.Init(reward);
			element.gameObject.SetActive(true);
			return element;
		}

		CapturesElement AddCapturesElement(int count) {
			var rt = Instantiate(capturesElementPrefab);
			rt.SetParent(capturesElementPrefab.parent, false);
			var element = rt.GetComponent<CapturesElement>();
			element.Init(count);
			element.gameObject.SetActive(true);
			return element;
		}

		NotificationElement AddNotificationElement(string text) {
			var rt = Instantiate(notificationElementPrefab);
			rt.SetParent(capturesElementPrefab.parent, false);
			var element = rt.GetComponent<NotificationElement>();
			element.Init(text);
			element.gameObject.SetActive(true);
			return element;
		}
	}
}

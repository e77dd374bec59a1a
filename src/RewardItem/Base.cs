/*
 * Base for reward kinds stored as assets. Each subclass applies a count to the player in Transfer
 * and reports its Type. ApplyCountModifiers returns the count unchanged unless a subclass
 * overrides it.
 */
using UnityEngine;

namespace RewardItem {
    public abstract class Base : ScriptableObject {
        public virtual int ApplyCountModifiers(int count) { return count; }
        /// <summary>
        /// Resolves names under the Resources "RewardItem" folder and returns null if nothing is
        /// found.
        /// </summary>
        public static Base Load(string name) { 
            var result= Resources.Load<Base>("RewardItem/" + name);
            return result;
        }

        public abstract void Transfer(int count);
        public abstract ERewardType Type { get; }
    }
}

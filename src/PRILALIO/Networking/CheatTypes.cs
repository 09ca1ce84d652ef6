/*
 * Lists the cheat kinds: max levels, added scrolls or tanks, level unlocks, max energy and account
 * reset.
 */
using UnityEngine;
using SimpleJson2;

namespace Prilalio.Networking {
    namespace Gamesparks.Events {
        public enum CheatTypes {
            MAX_LEVEL_ALL_CHARACTERS,
            ADD_SCROLLS,
            UNLOCK_ALL_LEVELS,
            MAX_ENERGY,
            RESET_ACCOUNT,
            ADD_TANK
        }

        
    }
}

/*
 * A request to save a castle's gold, mana, crystal and economy data string.
 */
using UnityEngine;

namespace dtos.toServer {
	public class EconomySaveDTO : BaseToServerDTO {
		public long castleId;
		public int gold;
		public int mana;
		public int crystal;
		public string economyData;
	}

}

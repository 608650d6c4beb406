/*
 * The reply to an attack start, which adds castle, player and resource fields to the failed flag.
 */
using gameConfig;

using UnityEngine;

namespace dtos.toClient {
	public class AttackStartResultDTO : BaseToClientDTO {
		public long castleId;
		public string playerName;
		public string data;
		public int level;
		public int gold;
		public int mana;
	}

}

/*
 * A request reporting an attack's outcome, castle id, gold, mana and stars, along with the session
 * fields.
 */
using gameConfig;

using UnityEngine;

namespace dtos.toServer {
	public class AttackEndDTO : BaseToServerDTO {
		public GameConfigs.Outcome outcome;
		public long castleId;
		public int gold;
		public int mana;
		public int stars;
	}

}

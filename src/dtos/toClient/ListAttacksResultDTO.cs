/*
 * The reply listing attacks as an array of AttackLog entries, plus the inherited failed flag.
 */
using gameConfig;

using UnityEngine;

namespace dtos.toClient {
	public class ListAttacksResultDTO : BaseToClientDTO {

		public AttackLog[] attacks;

		/// <summary>
		/// One logged attack: the attacker, the gold and mana stolen, a timestamp, attack data and
		/// the outcome.
		/// </summary>
		public class AttackLog {
			public long attackerUid;
			public string attackerName;
			public int stolenGold;
			public int stolenMana;
			public long timestamp;
			public string attackData;
			public GameConfigs.Outcome outcome;

		}
	}

}

/*
 * A request to save a castle's data string, level and tutorial progress under its castle id.
 */
using UnityEngine;

namespace dtos.toServer {
	public class CastleSaveDTO : BaseToServerDTO {
		public long castleId;
		public string data;
		public int level;
		public string tutorialProgress;
	}

}

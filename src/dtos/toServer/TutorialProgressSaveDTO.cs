/*
 * A request to save only the tutorial progress string for a castle.
 */
using UnityEngine;

namespace dtos.toServer {
	public class TutorialProgressSaveDTO : BaseToServerDTO {
		public long castleId;
		public string tutorialProgress;
	}

}

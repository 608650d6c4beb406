/*
 * The reply to a castle load, carrying castle data, level, three resource counts, economy data and
 * tutorial progress.
 */
namespace dtos.toClient {
	public class CastleLoadResultDTO : BaseToClientDTO {
		public long castleId;
		public string data;
		public int level;
		public int gold;
		public int mana;
		public int crystal;
		public string economyData;
		public string tutorialProgress;
	}

}

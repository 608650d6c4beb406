/*
 * The reply to a login, with user id, session id, username, fail reason and last login time.
 */
using UnityEngine;

namespace dtos.toClient {
	public class LoginResultDTO : BaseToClientDTO {
		public long uid;
		public long sessionId;
		public string username;
		public string failReason;
		public long lastLogin;
	}

}

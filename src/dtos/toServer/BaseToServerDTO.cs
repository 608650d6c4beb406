/*
 * Base for requests that need a session. It adds a user id and session id to the client version.
 */
using UnityEngine;

namespace dtos.toServer {
	public class BaseToServerDTO : VersionedToServerDTO {
		public long uid;
		public long sessionId;
	}

}

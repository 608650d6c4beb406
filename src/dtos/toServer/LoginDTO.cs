/*
 * A login request with a user id and client version, and no session id field.
 */
using UnityEngine;

namespace dtos.toServer {
	public class LoginDTO : VersionedToServerDTO {
		public long uid;
	}

}

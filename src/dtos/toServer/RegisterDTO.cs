/*
 * A registration request made of a username and the client version, with no session fields.
 */
using UnityEngine;

namespace dtos.toServer {
	public class RegisterDTO : VersionedToServerDTO {
		public string username;
	}

}

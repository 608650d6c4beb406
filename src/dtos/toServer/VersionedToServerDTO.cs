/*
 * Base of the request classes, giving each of them the client version field.
 */
using UnityEngine;

namespace dtos.toServer {
	public class VersionedToServerDTO {

		public int clientVersion;
	}

}

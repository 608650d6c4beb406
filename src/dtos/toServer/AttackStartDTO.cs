/*
 * An attack start request. It sends only the inherited version, user id and session id.
 */
using gameConfig;

using UnityEngine;

namespace dtos.toServer {
	public class AttackStartDTO : BaseToServerDTO {
	}

}

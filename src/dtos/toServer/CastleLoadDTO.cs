/*
 * A castle load request. It carries only the inherited version, user and session fields.
 */
using UnityEngine;

namespace dtos.toServer {
	public class CastleLoadDTO : BaseToServerDTO {
	}

}

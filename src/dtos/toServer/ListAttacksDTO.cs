/*
 * A request for the attack list. It sends only the inherited version, user and session fields.
 */
using UnityEngine;

namespace dtos.toServer {
	public class ListAttacksDTO : BaseToServerDTO {
	}

}

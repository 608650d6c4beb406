/*
 * The reply to registration, carrying a user id and username along with the failed flag.
 */
using UnityEngine;

namespace dtos.toClient {
	public class RegisterResultDTO : BaseToClientDTO {
		public long uid;
		public string username;
	}

}

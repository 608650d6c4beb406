/*
 * Base for server replies. Every derived result shares this failed flag.
 */
namespace dtos.toClient {
	public class BaseToClientDTO {
		public bool failed;
	}

}

/*
 * Declares a command callback delegate and add/edit credential form modes.
 */
namespace Library {
	public delegate object CallbackCredFormAction(string Command);
	public enum CredFormMode {
		CredentialAdd,
		CredentialEdit,
	}
}

/*
 * Callback with no arguments, raised when an update operation completes.
 */
namespace Launchie {
	public delegate void OnDone();	
}

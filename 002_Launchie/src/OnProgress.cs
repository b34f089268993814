/*
 * Callback receiving the current operation's progress as a percentage.
 */
namespace Launchie {
	public delegate void OnProgress(double progress);
}

/*
 * Callback receiving the exception that ended an update operation.
 */
using System;

namespace Launchie {
	public delegate void OnError(Exception ex);	
}

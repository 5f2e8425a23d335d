// Stand-in for Rewired.ControllerStatusChangedEventArgs: sent when a controller connects or
// disconnects. The stand-in has no joysticks, so nothing connects after start.
using System;

namespace Rewired
{
	public class ControllerStatusChangedEventArgs : EventArgs
	{
		public string name { get; }
		public int controllerId { get; }
		public ControllerType controllerType { get; }
	}
}

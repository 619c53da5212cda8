/*
 * Calls timerElapsed every second through Device.StartTimer while it returns true.
 */
using System;
using ServiceApp.Core.Interface;
using Xamarin.Forms;

namespace ServiceApp.Interface
{
	public class PortableDeviceTimer : ITimer
	{
		public void KickOffTimer(Func<bool> timerElapsed)
		{
			Device.StartTimer(new TimeSpan(0, 0, 1), timerElapsed);
		}
	}
}

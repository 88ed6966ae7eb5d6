// Starts EvveRex on the stand-in device (stubs/Android): one command a line on standard input, the screen on output.
using System;

Android.Host.Device.Run(typeof(EvveRex.Droid.EvveRexApplication).Assembly, Console.In, Console.Out);

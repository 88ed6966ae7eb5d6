/*
 * Single-character command strings queued through Transmit; NoOp also serves as the heartbeat.
 */
namespace EvveRex.Droid.Devices.Alexander
{
    public static class AlexanderCommands
    {
        public static string VolumeUp = "+";
        public static string VolumeDown = "-";
        public static string Mute = "M";
        public static string Source = "S";
        public static string NoOp = "_";
    }
}

// Stand-in for the USB licence dongle and its activation service, a device and a licence server
// that are not here. No dongle is ever found and every activation code is refused, so the
// licence check of the project's code stays in force.
namespace UsbDongle
{
    public static class Dongle
    {
        /// <summary>Opens the dongle; false when none answers, which is always here.</summary>
        public static bool Open()
        {
            return false;
        }

        /// <summary>Hands an activation code to the activation service, which refuses it.</summary>
        public static bool Activate(string code)
        {
            return false;
        }

        public static void Close()
        {
        }
    }
}

// Stand-in for the Xam.Plugins.Messaging package (Plugin.Messaging): the phone dialer.
using System;
using AndroidStub;

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static Messaging Current { get; } = new Messaging();
    }

    public class Messaging
    {
        public PhoneDialer PhoneDialer { get; } = new PhoneDialer();
    }

    public class PhoneDialer
    {
        /// <summary>The phone can place calls.</summary>
        public bool CanMakePhoneCall => true;

        /// <summary>Opens the phone's dialer with the number.</summary>
        public void MakePhoneCall(string number, string name = null)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            Phone.ShowSystemScreen("Dialer: " + number.Trim());
        }
    }
}

/*
 * Defines a fixed set of named login screen states as static instances.
 * LoginMenu.SwitchLoginScreen compares them with ==, which here compares references, and ToString
 * returns the stored name.
 */
using UnityEngine;

namespace MetaversePack.Runtime
{
    public class LoginScreen
    {
        public string Value { get; private set; }
        /// <summary>
        /// The constructor is protected, so only this type and its subclasses can create states,
        /// and each static instance is a separate object.
        /// </summary>
        protected LoginScreen(string value)
        {
            Value = value;
        }
        public static readonly LoginScreen Access = new LoginScreen("Access");
        public static readonly LoginScreen Connecting = new LoginScreen("Connecting");
        public static readonly LoginScreen Redirect = new LoginScreen("Redirect");
        public static readonly LoginScreen StageSelector = new LoginScreen("StageSelector");
        public static readonly LoginScreen BundleDownload = new LoginScreen("BundleDownload");

        public override string ToString()
        {
            return this.Value;
        }
    }
}

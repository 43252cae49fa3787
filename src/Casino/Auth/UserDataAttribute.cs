/*
 * Marks a UserData subclass with the app name that User.InstantiateUserData compares with
 * CasinoApp.instance.name to choose which type to create.
 */
using System;

namespace Wellezo.Casino.Auth
{
    [AttributeUsage(AttributeTargets.All,
                    Inherited = false,
                    AllowMultiple = false)]
    public class UserDataAttribute : System.Attribute
    {
        public readonly string appName;

        public UserDataAttribute(string appName)
        {
            this.appName = appName;
        }
    }
}

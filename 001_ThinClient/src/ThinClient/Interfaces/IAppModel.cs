/*
 * Exposes the client configuration, user info and web app address as read-only values.
 */
using System;

namespace ThinClient.Interfaces
{
    public interface IAppModel
    {
        Models.ThinClientConfig Config { get; }
        Models.UserInfo UserInfo { get; }
        Uri WebAppUri { get; }
    }
}

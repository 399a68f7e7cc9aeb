namespace Oblatix.ManicTime.Server.Security;

public interface IUserContextScopeFactory
{
    /// <summary>
    /// Makes the context current until the returned scope is disposed.
    /// </summary>
    IDisposable Create(UserContext userContext);
}

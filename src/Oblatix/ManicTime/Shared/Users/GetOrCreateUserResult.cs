namespace Oblatix.ManicTime.Shared.Users;

public sealed record GetOrCreateUserResult(ServerUser ServerUser, bool UserExisted);

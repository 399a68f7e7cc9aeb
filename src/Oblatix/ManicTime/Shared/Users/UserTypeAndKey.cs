namespace Oblatix.ManicTime.Shared.Users;

public static class UserTypeAndKey
{
    public static string Format(string userType, string userKey)
    {
        // Example: "Windows" and "bob" give "Windows/bob"; a slash inside either part is not
        // escaped.
        return userType + "/" + userKey;
    }
}

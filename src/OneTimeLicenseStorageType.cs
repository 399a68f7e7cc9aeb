/// <summary>
/// Trial has value zero, so a default value reads as Trial.
/// </summary>
internal enum OneTimeLicenseStorageType
{
    Trial,
    Licensed
}

internal enum ViewMode
{
    Base64String
}

/// <summary>
/// One include or exclude list entry; its only data is FullName.
/// </summary>
class IncludeExcludeItem
{
    public string FullName;
}

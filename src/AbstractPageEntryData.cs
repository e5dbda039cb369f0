/// <summary>
/// Marks a type as one entry of a search results page.
/// </summary>
public interface AbstractPageEntryData<TData> where TData : class, AbstractPageEntryData<TData>
{
}

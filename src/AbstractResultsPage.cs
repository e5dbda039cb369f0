using System;
using System.Collections.Generic;

/// <summary>
/// One page of search results as the backend sends it: the entries of the page and the number of
/// results the whole search has.
/// </summary>
[Serializable]
public abstract class AbstractResultsPage<TData> where TData : class, AbstractPageEntryData<TData>
{
    public List<TData> entries = new List<TData>();
    public int totalCount;
}

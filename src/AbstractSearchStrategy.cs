/*
 * Defines the backend that fetches one page per query and reports success and page data through
 * the callback, plus control over a running search.
 */
using System;

public abstract class AbstractSearchStrategy<TPhrase,TData,TPageData> where TPhrase : AbstractSearchPhrase<TPhrase> where TData : class,AbstractPageEntryData<TData> where TPageData : AbstractResultsPage<TData>
{
    public abstract void RequestResults(PageQuery<TPhrase> query, Action<PageQuery<TPhrase>,bool,TPageData> onExtenralFinished);
    public abstract void StopSearch();
    public abstract bool IsSearchRunning();
}

using System.Collections.Generic;

/// <summary>
/// Points at the cached results of one search phrase within a worker's results list; the worker sets
/// the list once and moves Phrase to the search last answered (null after a failed one).
/// </summary>
public abstract class AbstractResultsIndexer<TPhrase,TData,TPageData,TResults> where TPhrase : AbstractSearchPhrase<TPhrase> where TData : class,AbstractPageEntryData<TData> where TPageData : AbstractResultsPage<TData> where TResults : AbstractSearchResults<TPhrase,TData,TPageData>
{
    public TPhrase Phrase { get; set; }

    protected List<TResults> ResultsSource { get; private set; }

    public void SetResultsSource(List<TResults> resultsSource)
    {
        ResultsSource = resultsSource;
    }
}

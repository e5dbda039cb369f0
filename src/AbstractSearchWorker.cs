/*
 * Caches search results per phrase and fetches further pages through a strategy. GetMoreResults
 * picks one of three paths: a new or expired phrase starts over at page 1, a phrase other than the
 * last one reuses its cached results at once, and repeating the last phrase fetches its next page.
 * Each reply passes through GetResultsInternal, which raises OnSinglePageRecieved on success
 * before the per-call callback merges the page into that phrase's results and raises
 * OnPostProcessSearchResults.
 */
using System;
using System.Collections.Generic;

public abstract class AbstractSearchWorker<TPhrase,TData,TPageData,TResults,TIndexer> where TPhrase : AbstractSearchPhrase<TPhrase> where TData : class,AbstractPageEntryData<TData> where TPageData : AbstractResultsPage<TData> where TResults : AbstractSearchResults<TPhrase,TData,TPageData>,new() where TIndexer : AbstractResultsIndexer<TPhrase,TData,TPageData,TResults>,new()
{
    // external event
    public event Action<TPhrase,List<TData>> OnPostProcessSearchResults = delegate { };
    
    // external event
    public event Action<PageQuery<TPhrase>,TPageData> OnSinglePageRecieved = delegate { };
    
    /// <summary>
    /// One results object per distinct phrase, matched with the phrase's == operator; the indexer
    /// is given this same list in the constructor.
    /// </summary>
    public List<TResults>       SearchResults;
    public TIndexer             LastSearchResults { get ; private set; }
    /// <summary>
    /// Seconds a cached phrase stays valid when switching back to it; zero or less disables expiry.
    /// </summary>
    public float                SearchResultsValidityTTL { get; private set; }
    public int                  ResultsPerPage { get; private set; }
    public TPhrase              LastUsedSearchPhrase { get ; private set; }
    
    AbstractSearchStrategy<TPhrase,TData,TPageData>   searchStrategy;
    public AbstractSearchWorker(float resultsTTL, int resultsPerPage, AbstractSearchStrategy<TPhrase,TData,TPageData> pSearchStrategy)
    {
        ResultsPerPage = resultsPerPage;
        LastUsedSearchPhrase = null;
        SearchResultsValidityTTL = resultsTTL;
        SearchResults = new List<TResults>();
        searchStrategy = pSearchStrategy;
        LastSearchResults = new TIndexer();
        LastSearchResults.SetResultsSource(SearchResults);
    }
    
    public void GetMoreResults(TPhrase phrase, Action<bool,TResults,int> onGetMoreLevelsCompleted = null)
    {
        TResults existingResults = null;
        int newIndex = -1;
        
        // Used only on the cached path, where the callback runs synchronously; the query callback
        // below captures the delegate directly.
        WeakReference weakCallback = new WeakReference(onGetMoreLevelsCompleted);
        
        // Taken once per call so a page-1 reply stamps the results with the time the request
        // began.
        var timeStamp = Singleton.TimeMachine.GetRealUtcTime();
        
        // Reads existingResults when it runs, not when created, so the assignments below must
        // happen before any request is sent.
        Action<PageQuery<TPhrase>,bool,TPageData> queryCallback = (query,success,resultData) =>
        {
            if (success)
            {
                // Page 1 re-initializes the results, dropping earlier pages and counts, then
                // stamps the request time.
                if (query.ShowPage == 1)
                {
                    existingResults.Initialize(query.searchPhrase);
                    existingResults.queryTime = timeStamp;
                }
                
                int actualCount = resultData.totalCount;
                // A smaller total from the server than already counted sets queryTime to MinValue,
                // so with a positive TTL the next switch back to this phrase refetches from page
                // 1.
                if (actualCount < existingResults.totalResults)
                {
                    existingResults.queryTime = DateTime.MinValue;
                }
                
                // Counted before appending, so the callback gets the index of the first new entry;
                // with 20 entries held, the new page starts at index 20.
                newIndex = existingResults.availableResults;

                // ignore results that are empty - those would be placed at the end
                // these end empty pages are needed to mark the end of the results
                if (resultData.entries.Count>0)
                {
                    existingResults.AddPage(query.searchPhrase, existingResults.NextPageForQuery, resultData);
                }
                
                // Empty pages add zero, so totalResults grows only by entries actually received.
                existingResults.totalResults += resultData.entries.Count;

                LastSearchResults.Phrase = query.searchPhrase;
                OnPostProcessSearchResults(query.searchPhrase, resultData.entries);
            }
            else
            {
                // A null phrase makes the next call for an existing phrase take the
                // cached-or-expired branch instead of fetching the next page.
                LastSearchResults.Phrase = null;
            }
            // Also runs on failure, with newIndex still -1.
            if (onGetMoreLevelsCompleted != null)
            {
                onGetMoreLevelsCompleted(success, existingResults, newIndex);
            }
        };
        
        existingResults = SearchResults.Find((a)=>
        {
            return a.Phrase == phrase;
        });            
        
        if (existingResults == null)
        {   
            existingResults = new TResults();
            existingResults.Initialize(phrase);
            
            SearchResults.Add(existingResults);
            
            LastUsedSearchPhrase = phrase.Clone() as TPhrase;
            GetResultsInternal(new PageQuery<TPhrase>(phrase, timeStamp, ResultsPerPage, 1), queryCallback);
        }
        else if (LastSearchResults.Phrase != phrase || phrase != LastUsedSearchPhrase)
        {
            // Expired only when TTL is positive and the age exceeds it; with a TTL of 60 and a
            // query 90 seconds old, the results are replaced and fetching restarts at page 1.
            if ((SearchResultsValidityTTL > 0.0f) && (DateTime.UtcNow - existingResults.queryTime > TimeSpan.FromSeconds(SearchResultsValidityTTL)))
            {
                SearchResults.Remove(existingResults);
                existingResults = new TResults();
                existingResults.Initialize(phrase);
                SearchResults.Add(existingResults);
                
                LastUsedSearchPhrase = phrase.Clone() as TPhrase;
                GetResultsInternal(new PageQuery<TPhrase>(phrase, timeStamp, ResultsPerPage, 1), queryCallback);
            }
            else
            {
                // Makes this phrase current without a request; index 0 lets the caller read the
                // cached entries from the start.
                LastSearchResults.Phrase = phrase;
                LastUsedSearchPhrase = phrase.Clone() as TPhrase;
                InvokeWeakReferenceCallback(weakCallback, true, existingResults,0);
            }
        }
        else
        {
            LastUsedSearchPhrase = phrase.Clone() as TPhrase;
            // Reuses the stored queryTime so later pages carry the same timestamp as page 1.
            PageQuery<TPhrase> query = new PageQuery<TPhrase>(phrase, existingResults.queryTime, ResultsPerPage, existingResults.NextPageForQuery);
            GetResultsInternal(query, queryCallback); 
        }
    }

    // routes request from the server back to the caller,
    // and also sends external event
    void GetResultsInternal(PageQuery<TPhrase> query, Action<PageQuery<TPhrase>,
    bool,TPageData> onExternalFinished)
    {
        // centralise the results completion here
        // to always route results back to the caller
        Action<PageQuery<TPhrase>,bool,TPageData> handle = ( q, success, pageData) =>
        {       
            // Success-only event; failures reach only the per-call callback.
            if (success)
            {
                OnSinglePageRecieved(q, pageData);
            }
            if (onExternalFinished != null)
            {
                onExternalFinished(q, success,pageData);
            }
        };
        
        RequestResults(query, handle); //requst stuff form the server
    }
    
    void InvokeWeakReferenceCallback(WeakReference weakDelegate, bool p1, TResults p2, int p3)
    {
        // Returns without calling if the delegate was collected or is not the expected Action
        // type.
        if (weakDelegate == null) return;
        if (!weakDelegate.IsAlive) return;
        
        var  casted = weakDelegate.Target as Action<bool,TResults,int>;
        if (casted == null) return;
        casted(p1, p2, p3);
    }
    
    void RequestResults(PageQuery<TPhrase> query, Action<PageQuery<TPhrase>,bool, TPageData> onExtenralFinished)
    {
        searchStrategy.RequestResults(query, onExtenralFinished);
    }
    
    public void StopSearch()
    {
        searchStrategy.StopSearch();
    }
    
    public bool IsSearchRunning()
    {
        return searchStrategy.IsSearchRunning();
    }
    
    public void Clear()
    {
        StopSearch();
        SearchResults.Clear();
    }
}

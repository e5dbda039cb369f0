/*
 * Holds the pages of entries fetched for one phrase, in arrival order, and exposes them as one
 * flat list. Initialize must run before pages are added: it clones the phrase, clears pages and
 * restarts numbering at page 1, and each AddPage then advances NextPageForQuery by one.
 */
using System;
using System.Collections.Generic;

// data - the result of a single search
public abstract class AbstractSearchResults<TPhrase,TData,TPageData> where TPhrase : AbstractSearchPhrase<TPhrase> where TData : class,AbstractPageEntryData<TData> where TPageData : AbstractResultsPage<TData>
{
    // the search phrase that generate the results
    public TPhrase Phrase { get ; private set; }
    
    // number of complete results available
    public int totalResults = 0;
    /// <summary>
    /// Sum of entries across all pages, recomputed on every read; totalResults, by contrast, is
    /// maintained by the caller.
    /// </summary>
    public int availableResults
    { 
        get 
        {
            return GetCount();
        }
    }
    public int NextPageForQuery { get; private set; }
    
    // The time the search was conducted
    public DateTime queryTime = DateTime.MinValue;
	
    List<TPageData> pages = new List<TPageData>();
    
    public AbstractSearchResults()
    {
    }
    
    int GetCount()
    {
        int count = 0;
        for (int a=0; a<pages.Count; a++)
        {
            count += pages[a].entries.Count;
        }
        return count;
    }
    
    public virtual void Initialize(TPhrase phrase)
    {
        // MinValue marks the results as having no valid query time; the worker stamps the real
        // time after page 1 arrives.
        queryTime = DateTime.MinValue;
        Phrase = phrase.Clone() as TPhrase;
        NextPageForQuery = 1;
        pages.Clear();
        totalResults = 0;
    }
    
    public virtual void AddPage(TPhrase phrase, int pageIdx, TPageData nextpage)
    {
        pages.Add(nextpage);
        NextPageForQuery ++;
    }

    public TData this[int indexToFind]
    {
        get
        {
            // Walks pages in order counting entries; with pages of 3 and 2 entries, index 4
            // returns the second entry of the second page, while 5 or more, or a negative index,
            // returns null.
            int count = 0;
            for (int a=0; a<pages.Count; a++)
            {
                for (int b=0; b<pages[a].entries.Count; b++)
                {
                    if (count == indexToFind)
                        return pages[a].entries[b];
                    
                    count++;
                }
            }
            return null;
        }
    }
}

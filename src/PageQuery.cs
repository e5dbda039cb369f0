/*
 * Describes one page request for a phrase and turns it into a query string on the first read of
 * FilterString.
 */
using System;
using System.Text;
using static Usefull;

public class PageQuery<TPhrase> where TPhrase : AbstractSearchPhrase<TPhrase>
{
    public TPhrase searchPhrase { get; private set; }
    public int PerPage { get; private set; }
    public int ShowPage { get; private set; }
    
    public DateTime TimeStamp { get; private set; }
    
    private string _filterString = string.Empty;
    public string FilterString
    {
        get
        {
            // Built once and cached; if the phrase text is empty the cache stays empty, so it is
            // rebuilt on every read.
            if (string.IsNullOrEmpty(_filterString))
            {
                _filterString = searchPhrase.ToString();
               
                
                if (string.IsNullOrEmpty(_filterString))
                    return string.Empty;
                
                
                // With phrase text "q=cat", 20 per page and page 2 this gives
                // "q=cat&per_page=20&page=2", plus "&qts=" and the timestamp when TimeStamp is
                // UTC.
                var temp = new StringBuilder(searchPhrase.ToString());
                temp.Append("&per_page=");
                temp.Append(PerPage);
                temp.Append("&page=");
                temp.Append(ShowPage);
                // DateTime.MinValue has Unspecified kind, so a query carrying a reset queryTime
                // gets no qts part.
                if (TimeStamp.Kind == DateTimeKind.Utc)
                {
                    temp.Append("&qts=");
                    temp.Append(Time.GetNixTimestampFromUTCTime(TimeStamp));
                }
                _filterString = temp.ToString();
            }
            return _filterString;
        }
    }
    
    public PageQuery(TPhrase phrase, DateTime timestamp, int resultsPerPage, int getPage)
    {
        searchPhrase = phrase;
        PerPage = resultsPerPage;
        ShowPage = getPage;
        TimeStamp = timestamp;
    }
}

/*
 * Defines the equality contract that search phrases use as cache keys. Subclasses supply Clone and
 * the typed Equals, and the == operator reaches that typed Equals through Equals(object). The base
 * versions return null and false, so a subclass that overrides neither never matches and clones to
 * null.
 */
using System;

public abstract class AbstractSearchPhrase<TPhrase> : ICloneable, IEquatable<TPhrase>
{
    protected AbstractSearchPhrase()
    {
    }

    public virtual object Clone()
    {
        return null;
    }

    public virtual bool Equals(TPhrase other)
    {
        return false;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        
        AbstractSearchPhrase<TPhrase> compare = obj as AbstractSearchPhrase<TPhrase>;
        
        if (compare == null) return false;
		return (obj is TPhrase) && this.Equals((TPhrase)obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

	public static bool operator == (AbstractSearchPhrase<TPhrase> p1, AbstractSearchPhrase<TPhrase> p2)
	{
        if (ReferenceEquals(p1,p2))
            return true;
        if (((object)p1 == null) || ((object)p2 == null))
            return false;
        
    	// p2 is typed as the base class, so this picks Equals(object), which calls Equals(TPhrase)
    	// only when p2 really is a TPhrase.
    	return p1.Equals(p2);
	}
	public static bool operator != (AbstractSearchPhrase<TPhrase> p1, AbstractSearchPhrase<TPhrase> p2)
	{
    	return !(p1 == p2);
	}
}

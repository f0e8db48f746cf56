using System.Text;
using solnovik;
using Xunit;

public class PartsTests
{
    [Fact]
    public void BMStringMatchFindsTheFirstMatchFromTheStartIndex()
    {
        // A partial match of "aaa" must not shift past the match that overlaps it.
        Assert.Equal(1, BMStringMatch.search(new StringBuilder("baaaa"), "aaa", 0));
        Assert.Equal(1, BMStringMatch.search(new StringBuilder("baaac"), "aaa", 0, 5));
        // A char code above 1000 in the text is skipped over like any other.
        Assert.Equal(5, BMStringMatch.search(new StringBuilder("abc\u1200 abc"), "abc", 1));
        Assert.Equal(5, BMStringMatch.search(new StringBuilder("ab \u1200 abc"), "abc", 1, 8));
    }

    [Fact]
    public void WStackPopOnEmptyReturnsTheFallback()
    {
        Assert.Equal(-1, new WStack<int>().pop());
        Assert.Null(new WStack<string>().pop());
    }
}

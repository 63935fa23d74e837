/// <summary>The player's officer rank, lowest first; indexes rank scores, names and sprites.</summary>
public enum Rank
{
    SecondLieutenant,
    FirstLieutenant,
    Captain,
    Major,
    LieutenantColonel,
    Colonel
}

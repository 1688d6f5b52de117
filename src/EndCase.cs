/// <summary>
/// Records how a finished Board ended: a score limit, a repeated position, or no valid move left.
/// </summary>
public enum EndCase
{
    SCORE,
    CYCLE,
    IMPASSE
}

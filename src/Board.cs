using System;
using System.Linq;

/* Oware (Abapa): houses 0-5 are player 0's, 6-11 player 1's,
 * counters are sown anticlockwise and captured into the mover's store
 */
public class Board
{
    public int[] houses = { 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4 };
    public int[] scores = new int[2];
    public int player = 0;

    // what the last move took from each house
    public int[] captures = new int[12];
    public bool grandSlam = false;

    public bool finished = false;
    public EndCase endCase;

    public Board()
    {
    }

    // a board as ToString wrote it: houses, scores, player
    public Board(string saved)
    {
        int[] values = saved.Split(',').Select(int.Parse).ToArray();
        Array.Copy(values, houses, 12);
        Array.Copy(values, 12, scores, 0, 2);
        player = values[14];
        Check();
    }

    public override string ToString()
    {
        return string.Join(",", houses.Concat(scores).Append(player));
    }

    public static int GetSide(int house)
    {
        return house / 6;
    }

    public bool Valid(int house)
    {
        if (GetSide(house) != player || houses[house] == 0) return false;

        // an opponent with no counters must be given some
        int opponent = 1 - player;
        if (houses.Skip(opponent * 6).Take(6).Sum() > 0) return true;
        return houses[house] >= (player + 1) * 6 - house;
    }

    public Board Play(int house)
    {
        Board board = new Board();
        board.houses = (int[])houses.Clone();
        board.scores = (int[])scores.Clone();
        board.player = 1 - player;

        // sow, passing over the emptied house
        int count = houses[house];
        board.houses[house] = 0;
        int next = house;
        while (count > 0)
        {
            next = (next + 1) % 12;
            if (next == house) continue;
            board.houses[next]++;
            count--;
        }

        // capture 2s and 3s back from the last house, not past the edge of the opponent's side
        int first = board.player * 6;
        for (int h = next; h >= first && h < first + 6 && (board.houses[h] == 2 || board.houses[h] == 3); --h)
        {
            board.captures[h] = board.houses[h];
        }

        int taken = board.captures.Sum();
        if (taken > 0 && taken == board.houses.Skip(first).Take(6).Sum())
        {
            board.grandSlam = true;
            board.captures = new int[12];
        }

        for (int h = 0; h < 12; ++h)
        {
            board.houses[h] -= board.captures[h];
            board.scores[player] += board.captures[h];
        }

        board.Check();
        return board;
    }

    public void Check()
    {
        if (scores[0] > 24 || scores[1] > 24 || (scores[0] == 24 && scores[1] == 24))
        {
            finished = true;
            endCase = EndCase.SCORE;
        }
        else if (!Enumerable.Range(0, 12).Any(Valid))
        {
            End(EndCase.IMPASSE);
        }
    }

    // each side's counters go into its own store
    public void End(EndCase end)
    {
        finished = true;
        endCase = end;
        for (int h = 0; h < 12; ++h)
        {
            scores[GetSide(h)] += houses[h];
            houses[h] = 0;
        }
    }

    public int Winner()
    {
        if (scores[0] > scores[1]) return 0;
        if (scores[1] > scores[0]) return 1;
        return -1;
    }
}

/*
 * Holds the mode, the level and its highest, and the game as a list of Board strings whose last
 * entry is current. Advance, Clear, LevelUp and LevelDown each write all of these to PlayerPrefs,
 * with the game saved under game0 as the list joined by semicolons. BeginSearch hands the current
 * board to a worker thread that picks a move by depth-limited negamax. The worker clears searching
 * once computerChoice holds the move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

/* The game's state: the mode, the levels, the game in progress and its history,
 * saved through PlayerPrefs whenever they change; and the computer player
 */
public class Model : MonoBehaviour
{
    public Mode mode;
    public int level;
    public int highest;

    public Board current;
    public Board previous;

    public volatile bool searching = false;
    public int computerChoice = -1;

    // every position of the game so far, to find a cycle
    protected List<string> history = new List<string>();

    public void Load()
    {
        mode = (Mode)PlayerPrefs.GetInt("mode", (int)Mode.ZEROPLAYER);
        level = PlayerPrefs.GetInt("level", 0);
        highest = PlayerPrefs.GetInt("highest", 0);
        Load(0);
    }

    public void Load(int slot)
    {
        string saved = PlayerPrefs.GetString("game" + slot, "");
        if (saved == "")
        {
            Clear();
            return;
        }
        history = saved.Split(';').ToList();
        current = new Board(history.Last());
        previous = null;
        // A game saved after it finished is not resumed, and a fresh one replaces it.
        if (current.finished) Clear();
    }

    public void Save()
    {
        PlayerPrefs.SetInt("mode", (int)mode);
        PlayerPrefs.SetInt("level", level);
        PlayerPrefs.SetInt("highest", highest);
        PlayerPrefs.SetString("game0", string.Join(";", history));
    }

    public void Advance(int house)
    {
        previous = current;
        current = current.Play(house);
        // The check runs before this position is added, so the first repeat of any earlier
        // position ends the game as a cycle.
        if (!current.finished && history.Contains(current.ToString())) current.End(EndCase.CYCLE);
        history.Add(current.ToString());
        Save();
    }

    public void Clear()
    {
        current = new Board();
        previous = null;
        history = new List<string> { current.ToString() };
        Save();
    }

    public void ChangeMode(Mode mode)
    {
        this.mode = mode;
        Clear();
    }

    public void LevelUp()
    {
        // Keeps the level in 0-6, which gives search depths 2 to 8.
        level = Math.Min(level + 1, 6);
        highest = Math.Max(highest, level);
        Save();
    }

    public void LevelDown()
    {
        level = Math.Max(level - 1, 0);
        Save();
    }

    // looks ahead on a worker thread; Game polls searching
    public void BeginSearch()
    {
        searching = true;
        // Play always returns new boards, so the worker's board stays unchanged even when current
        // moves on.
        Board board = current;
        int depth = 2 + level;
        new Thread(() =>
        {
            computerChoice = Search(board, depth);
            // computerChoice is written before the volatile flag is cleared, so a thread that
            // reads searching as false then sees the new choice.
            searching = false;
        }) { IsBackground = true }.Start();
    }

    protected static int Search(Board board, int depth)
    {
        int choice = -1;
        // Starts at -int.MaxValue rather than int.MinValue, so negating it cannot overflow.
        int best = -int.MaxValue;
        for (int h = board.player * 6; h < board.player * 6 + 6; ++h)
        {
            if (!board.Valid(h)) continue;
            // Each reply only has to show whether it beats best, which narrows the window. choice
            // stays -1 when no house is valid.
            int value = -Negamax(board.Play(h), depth - 1, -int.MaxValue, -best);
            if (value > best)
            {
                best = value;
                choice = h;
            }
        }
        return choice;
    }

    // minimax with alpha-beta on the difference of the stores, for the side to move
    protected static int Negamax(Board board, int depth, int alpha, int beta)
    {
        // Scores are taken from the side to move, so stores of 10 and 7 with player 1 to move give
        // -3.
        if (board.finished || depth == 0) return board.scores[board.player] - board.scores[1 - board.player];
        for (int h = board.player * 6; h < board.player * 6 + 6 && alpha < beta; ++h)
        {
            if (board.Valid(h)) alpha = Math.Max(alpha, -Negamax(board.Play(h), depth - 1, -beta, -alpha));
        }
        return alpha;
    }
}

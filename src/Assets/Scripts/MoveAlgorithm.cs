/*
 * Turns one ordering of string items into another by repeated single-item moves, and scores how
 * far apart two orderings are. CalcMoves greedily picks, on each pass, the misplaced item whose
 * move to its goal index leaves the fewest flips (from ListController.CalculateFlips). It records
 * that choice as a Move and applies it to a working copy until the copy equals the goal.
 * CalcItemsMoved, AvgMoveSeverity and AvgMoveDistance summarize that move list, and Distance
 * combines them, with Extremity measuring how far an index sits from the list's centre.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MoveAlgorithm
{

    /// <summary>
    /// Both lists are expected to hold the same items; startList itself is left unchanged and only
    /// its copy is rearranged.
    /// </summary>
    public static List<Move> CalcMoves(List<string> goalList, List<string> startList)
    {
        float bestScore;
        int newLoc;
        List<float> scores = new List<float>();
        string bestItemToMove;
        int moveNum = 0;

        int listLen = goalList.Count;

        List<string> startListCopy = new List<string>();
        foreach (string s in startList)
        {
            startListCopy.Add(s);
        }

        List<string> aTemp = new List<string>();
        List<Move> moves = new List<Move>();

        while (!Enumerable.SequenceEqual(startListCopy, goalList))
        {
            //calc the flips in desired orders
            bestScore = ListController.CalculateFlips(startListCopy,goalList)+1;
            // bestScore starts one above the current flip count, so a candidate is accepted as
            // long as it adds no more than one flip.
            bestItemToMove = "";
            for (int i = 0; i < listLen; i++)
            {
                if (startListCopy[i] != goalList[i]) //it needs moving
                {
                    //calc the flips if it went in a new loc
                    newLoc = goalList.IndexOf(startListCopy[i]);
                    aTemp.Clear();
                    foreach (string s in startListCopy)
                    {
                        aTemp.Add(s);
                    }
                    aTemp.Remove(startListCopy[i]);
                    // Removing first and then inserting at the goal index places the item exactly
                    // where goalList has it in the trial list.
                    aTemp.Insert(newLoc, startListCopy[i]);
                    float score = ListController.CalculateFlips(aTemp, goalList);
                    // Tie-breakers: each index of travel lowers the score by 0.01, and so does
                    // each unit of Extremity at the landing spot, so among equal flip counts
                    // longer moves and moves towards the list ends win; with <= a later index wins
                    // an exact tie.
                    score -= Mathf.Abs(goalList.IndexOf(startListCopy[i]) - i)/100f;
                    score -= Extremity(newLoc, listLen) / 100f;
                    scores.Add(score);
                    if (score <= bestScore)
                    {
                        bestItemToMove = startListCopy[i];
                        bestScore = score;
                    }
                }
            }
            // These positions are read before the move is applied: the item's index in the working
            // list, its goal index, and its index in the untouched startList.
            int indexAfterMove = startListCopy.FindIndex(n => n == bestItemToMove);
            int indexInGoalPg = goalList.FindIndex(n => n == bestItemToMove);
            int indexInFirstPage = startList.FindIndex(n => n == bestItemToMove);
            moves.Add(new Move(bestItemToMove, indexAfterMove, indexInGoalPg, indexInFirstPage));

            startListCopy.Remove(bestItemToMove);
            // The loop ends once the copy matches goalList.
            startListCopy.Insert(goalList.IndexOf(bestItemToMove), bestItemToMove); 
            moveNum++;
        }
        return moves;
    }

    public static int CalcItemsMoved(List<string> l1, List<string> l2)
    {
        return CalcItemsMoved(CalcMoves(l1, l2));
    }

    /// <summary>
    /// Counts distinct items, so an item moved twice counts once: moves of A, B, A give 2.
    /// </summary>
    public static int CalcItemsMoved(List<Move> moves)
    {
        List<string> moveItems = new List<string>();
        for(int i = 0; i < moves.Count; i++)
        {
            if (!moveItems.Contains(moves[i].item))
            {
                moveItems.Add(moves[i].item); 
            }
        }
        return moveItems.Count;
    }

    public static float AvgMoveSeverity(List<Move> moves, int numItems)
    {
        float avgSeverity = 0f;
        for(int i = 0; i < moves.Count; i++)
        {
            // Each move counts the larger Extremity of its two recorded positions.
            avgSeverity += Mathf.Max(Extremity(moves[i].originalListLocation,numItems), Extremity(moves[i].moveEndIndex, numItems));
        }
        return avgSeverity / moves.Count;
    }

    public static float AvgMoveDistance(List<Move> moves)
    {
        float avgDis = 0f;
        for (int i = 0; i < moves.Count; i++)
        {
            avgDis += Mathf.Abs(moves[i].originalListLocation - moves[i].moveEndIndex);
        }
        return avgDis / moves.Count;
    }

    public static float Distance(List<string> l1, List<string> l2)
    {
        List<Move> moves = CalcMoves(l1, l2);
        int itemsMoved = CalcItemsMoved(moves);
        // Returning early also keeps the averages below from dividing by a zero move count.
        if (itemsMoved == 0)
        {
            return 0f;
        }
        float severity = AvgMoveSeverity(moves, l1.Count);
        float avgDist = AvgMoveDistance(moves);
        // Example: 2 items moved, severity 1.5 and average distance 2 give 2 + 0.75 + 0.2 = 2.95.
        float dist = itemsMoved + (0.5f * severity) + (0.1f * avgDist);
        return dist;
    }

    public static float Extremity(int index, int numItems)
    {
        // Distance of index from the centre index: with 5 items the centre is 2, so index 0 gives
        // 2 and index 2 gives 0; with 4 items the centre is 1.5, so index 0 gives 1.5.
        return Mathf.Abs(index - (numItems - 1) / 2f);
    }
}

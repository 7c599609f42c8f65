/*
 * Plain data record holding one user's name, ids, rank and score, with no behaviour.
 */
using UnityEngine;

public class LeaderBoard 
{
    #region Variable

    public string username;
    public int userId;
    public int avatarid;
    public int rank;
    public float userScore;
    #endregion

 }

/*
 * Holds one leaderboard row as public fields, with a flag marking the row that belongs to the
 * current player.
 */
using UnityEngine;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Unity.Services.Authentication;


public class LeaderboardEntry
{
    public int rank;
    public string playerName;
    public int score;
    public int iteration;
    public string metadata;
    public bool isCurrentPlayer;
    public int stars;
}

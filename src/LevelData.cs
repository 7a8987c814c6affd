/*
 * Holds the settings for the current level: its name, win target and condition, level type, medal
 * thresholds and arena score range. A single shared instance is created on first access and kept
 * across scene loads. Two static helpers turn an arena score into a finishing place and a place
 * into a medal count.
 */
using UnityEngine;

public class LevelData : MonoBehaviour {
  private static LevelData m_Instance;
  /// <summary>
  /// On first access this creates a hidden object named _LevelData that is not saved, keeps it
  /// across scene loads and caches the component.
  /// </summary>
  public static LevelData Instance {
    get {
      if (m_Instance == null) {
        var gameObject = new GameObject("_LevelData");
        gameObject.hideFlags = HideFlags.DontSave;
        DontDestroyOnLoad(gameObject);
        m_Instance = gameObject.AddComponent<LevelData>();
      }

      return m_Instance;
    }
  }

  public string levelName = "TEST_LEVEL";
  public GameObject winTarget;
  public LevelData.WinCondition winCondition = LevelData.WinCondition.GrabTarget;

  public enum WinCondition {
    None,
    GrabTarget,
    LandOnMat,
    ArriveInRegion,
  }

  public enum LevelType {
    Challenge,
    Arena,
    FreePlay,
    Tutorial = 99,
  };

  // Timed run
  public LevelType levelType;
  public float timeMedal;
  public int scoreMedal;

  // Arena
  public float arenaTime = 60;
  public int arenaTopScore = 1000;
  public int arenaBotScore = 10;
  public static int CalculatePlayerPlaceForArena(int playerScore, int topScore, int botScore, int playerCount) {
    // Uses integer division. With top 1000, bottom 10 and 4 players the step is 990/4 + 1 = 248,
    // so the thresholds are 1000, 752 and 504, and then -1 for the last place. A playerCount of
    // zero throws a DivideByZeroException.
    int increment = (topScore - botScore) / playerCount + 1;
    var c = topScore;
    for (var i = 0; i < playerCount; i++) {
      // The returned place counts from 0. For example, a score of 600 fails 1000 and 752 but meets
      // 504, so it returns 2.
      if (playerScore >= c) {
        return i;
      }
      c -= increment;

      if (i == playerCount - 2) {
        // Just make sure the last player has a floor of 0
        // as this may have changed
        c = -1;
      }
    }

    // This is reached only when the score is below every threshold, including the final -1, or
    // when there is a single player who scores below topScore.
    return playerCount;
  }

  public static int CalculateMedalsForArena(int playerPlace) {
    var numMedals = 0;
    // Places 1, 2 and 3 get 5, 3 and 2 medals. Places 4 and 5, and any value below 1, fall into
    // the last branch and get 1 medal. Place 6 and above get none.
    if (playerPlace == 1) {
      numMedals = 5;
    } else if (playerPlace == 2) {
      numMedals = 3;
    } else if (playerPlace == 3) {
      numMedals = 2;
    } else if (playerPlace < 6) {
      numMedals = 1;
    }

    return numMedals;
  }
}

/*
 * Keeps a persistent currency total and the set of enemy ids that have already paid out, both
 * loaded in Awake and written to PlayerPrefs whenever collecting or spending changes them.
 * TryCollect rewards each enemy id once, across sessions as well. It also adds the reward to an
 * in-memory per-token tally for the current combat, which GetCombatBiser reads and ClearCombatLog
 * empties; that tally is never saved.
 */
using UnityEngine;
using System.Collections.Generic;

public class BiserManager : MonoBehaviour
{
    public static BiserManager instance;

    private const string TOTAL_KEY  = "BiserTotal";
    private const string KILLED_KEY = "BiserKilled"; // id убитых врагов через запятую

    private int totalBiser = 0;

    private HashSet<string> killedEnemies    = new HashSet<string>();
    private Dictionary<Token, int> combatLog = new Dictionary<Token, int>();

    void Awake()
    {
        instance = this;
        Load();
    }

    void Load()
    {
        totalBiser = PlayerPrefs.GetInt(TOTAL_KEY, 0);
        killedEnemies.Clear();
        string raw = PlayerPrefs.GetString(KILLED_KEY, "");
        // An empty saved string means no kills, and empty pieces from stray commas are dropped.
        if (raw.Length > 0)
            foreach (string id in raw.Split(','))
                if (id.Length > 0) killedEnemies.Add(id);
    }

    void Save()
    {
        PlayerPrefs.SetInt(TOTAL_KEY, totalBiser);
        PlayerPrefs.SetString(KILLED_KEY, string.Join(",", killedEnemies));
        PlayerPrefs.Save();
    }

    // Начислить бисер — возвращает сколько реально начислено
    public int TryCollect(string enemyId, int reward, Token collector)
    {
        if (string.IsNullOrEmpty(enemyId) || reward <= 0) return 0;
        // After the first call for an id, later calls with the same id return 0: a reward of 5 for
        // an id pays 5 once and then 0, so the total grows only once.
        if (killedEnemies.Contains(enemyId)) return 0; // уже собирали

        killedEnemies.Add(enemyId);
        totalBiser += reward;

        // Example: a token already holding 3 from this combat that collects a reward of 5 ends
        // with 8.
        int prev = combatLog.ContainsKey(collector) ? combatLog[collector] : 0;
        combatLog[collector] = prev + reward;

        Save();
        return reward;
    }

    public int GetTotal()
    {
        return totalBiser;
    }

    public bool SpendBiser(int amount)
    {
        // Spending exactly the whole total succeeds and leaves 0; a failed check changes and saves
        // nothing.
        if (totalBiser < amount) return false;
        totalBiser -= amount;
        Save();
        return true;
    }

    public bool HasCollected(string enemyId)
    {
        return !string.IsNullOrEmpty(enemyId) && killedEnemies.Contains(enemyId);
    }

    public int GetCombatBiser(Token t)
    {
        return combatLog.ContainsKey(t) ? combatLog[t] : 0;
    }

    public void ClearCombatLog()
    {
        combatLog.Clear();
    }

    public void ResetAll()
    {
        totalBiser = 0;
        killedEnemies.Clear();
        combatLog.Clear();
        PlayerPrefs.DeleteKey(TOTAL_KEY);
        PlayerPrefs.DeleteKey(KILLED_KEY);
        PlayerPrefs.Save();
    }
}

/*
 * Keeps the set of used upgrade ids, each with the token index it was applied to, and persists
 * them in PlayerPrefs as one comma-separated string of "id:index" entries. Awake publishes this
 * object as the shared instance and loads the saved state. MarkUsed and ResetAll write to
 * PlayerPrefs immediately.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeManager : MonoBehaviour
{
    public static UpgradeManager instance;

    private const string KEY = "UsedUpgrades";

    // HashSet быстрее List при большом количестве элементов
    private HashSet<string> used = new HashSet<string>();
    private Dictionary<string, int> tokenIndices = new Dictionary<string, int>();

    void Awake()
    {
        // A later Awake replaces the instance, so the most recently woken manager is the one cells
        // use.
        instance = this;
        Load();
    }

    private void Load()
    {
        used.Clear();
        tokenIndices.Clear();

        string saved = PlayerPrefs.GetString(KEY, "");
        if (saved.Length == 0) return;

        foreach (string pair in saved.Split(','))
        {
            if (pair.Length == 0) continue;

            // формат "id:tokenIndex"
            int colon = pair.IndexOf(':');
            if (colon >= 0)
            {
                string id = pair.Substring(0, colon);
                // For "abc:2" the id is "abc" and the index text is "2"; the split is at the first
                // colon.
                string idx = pair.Substring(colon + 1);
                // If parsing fails, tokenIdx stays 0, so a malformed index loads as token 0.
                int.TryParse(idx, out int tokenIdx);
                used.Add(id);
                tokenIndices[id] = tokenIdx;
            }
            else
            {
                // старый формат без индекса — совместимость
                used.Add(pair);
                // Entries without a colon load with index -1.
                tokenIndices[pair] = -1;
            }
        }
    }

    private void Save()
    {
        List<string> parts = new List<string>();
        foreach (string id in used)
        {
            int tokenIdx = -1;
            // Load and MarkUsed always fill both collections together, so every id in used has an
            // index here.
            tokenIndices.TryGetValue(id, out tokenIdx);
            parts.Add(id + ":" + tokenIdx);
        }
        PlayerPrefs.SetString(KEY, string.Join(",", parts.ToArray()));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Null or empty ids never count as used.
    /// </summary>
    public bool IsUsed(string id) => !string.IsNullOrEmpty(id) && used.Contains(id);

    public void MarkUsed(string id, int tokenIndex)
    {
        if (string.IsNullOrEmpty(id)) return;
        used.Add(id);
        tokenIndices[id] = tokenIndex;
        Save();
    }

    /// <summary>Индекс фишки на которую применили улучшение (-1 если нет данных)</summary>
    public int GetAppliedTokenIndex(string id)
    {
        if (tokenIndices.TryGetValue(id, out int idx)) return idx;
        return -1;
    }

    public void ResetAll()
    {
        used.Clear();
        tokenIndices.Clear();
        // Deleting the key means the next Load starts with an empty set.
        PlayerPrefs.DeleteKey(KEY);
        PlayerPrefs.Save();
    }
}

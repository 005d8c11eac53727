/*
 * Holds the sound clips assigned in the Inspector and plays them through one AudioSource on the
 * same object, which other scripts reach through the static instance. Awake finds or adds that
 * source before any clip can be played. Every named Play method forwards its clip to Play, which
 * quietly skips clips left unassigned.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until this object has woken; if several AudioManager objects
    /// exist, the one that wakes last is the one referenced.
    /// </summary>
    public static AudioManager instance;

    [Header("Кубики")]
    public AudioClip diceRollSingle;   // бросок перед движением
    public AudioClip diceRollCombat;   // бросок в бою

    [Header("Движение")]
    public AudioClip tokenStep;        // шаг фишки с клетки на клетку

    [Header("Бой — урон и ничья")]
    public AudioClip playerDamage;     // игрок теряет хп
    public AudioClip enemyDamage;      // враг теряет хп
    public AudioClip combatDraw;       // ничья в раунде

    [Header("Смерть")]
    public AudioClip playerDeath;      // фишка умирает
    public AudioClip enemyDeath;       // враг убит

    [Header("Бой — события")]
    public AudioClip combatStart;
    public AudioClip combatVictory;
    public AudioClip combatDefeat;
    public AudioClip shakeRoll;

    [Header("Апгрейд")]
    public AudioClip upgrade;

    [Header("Глобальные события")]
    public AudioClip gameOver;
    public AudioClip gameVictory;
    public AudioClip restart;

    private AudioSource src;

    void Awake()
    {
        instance = this;
        src = GetComponent<AudioSource>();
        // Adding a source when none exists gives Play something to play through without needing
        // one in the scene setup.
        if (src == null) src = gameObject.AddComponent<AudioSource>();
        // Turned off so the source never starts on its own; sound only comes from PlayOneShot
        // calls.
        src.playOnAwake = false;
    }

    public void Play(AudioClip clip)
    {
        if (clip == null || src == null) return;
        // PlayOneShot lets clips overlap, so a step sound and a damage sound fired in the same
        // frame both play.
        src.PlayOneShot(clip);
    }

    public void PlayDiceRollSingle() => Play(diceRollSingle);
    public void PlayDiceRollCombat() => Play(diceRollCombat);
    public void PlayTokenStep()      => Play(tokenStep);
    public void PlayPlayerDamage()   => Play(playerDamage);
    public void PlayEnemyDamage()    => Play(enemyDamage);
    public void PlayCombatDraw()     => Play(combatDraw);
    public void PlayPlayerDeath()    => Play(playerDeath);
    public void PlayEnemyDeath()     => Play(enemyDeath);
    public void PlayCombatStart()    => Play(combatStart);
    public void PlayCombatVictory()  => Play(combatVictory);
    public void PlayCombatDefeat()   => Play(combatDefeat);
    public void PlayShakeRoll()      => Play(shakeRoll);
    public void PlayUpgrade()        => Play(upgrade);
    public void PlayGameOver()       => Play(gameOver);
    public void PlayGameVictory()    => Play(gameVictory);
    public void PlayRestart()        => Play(restart);
}

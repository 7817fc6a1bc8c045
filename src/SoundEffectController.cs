/*
 * Plays one-shot positional sound effects chosen by an EffectType. Each static string array lists
 * Resources paths for one effect. getAudioClip picks one path at random and loads it.
 * playSoundEffect puts that clip on a new temporary GameObject at the given position, sets it up
 * as a fully 3D source with linear falloff, plays it, and schedules the object's destruction after
 * the clip's length. Settings supplies both the on/off switch and the global volume.
 */
using UnityEngine;

public class SoundEffectController
{

    /// <summary>
    /// Each value maps to one array in getAudioClip; a value with no case there yields a null clip,
    /// which playSoundEffect logs and discards.
    /// </summary>
    public enum EffectType
    {
        Sword_Sword,
        Shield_Arrow,
        Bow,
        Kill,
        SlashWound,
        ArrowImpact,
        Crossbow,
        Stab,
        CatapultProjectile_Metal,
        CatapultProjectile_Impact,
        Catapult_Shot,
        Hwacha_Shot,
        HandCannon_Shot,
        Sword_Wood,
        castle_break,
        tower_break
    }

    /// <summary>
    /// Seven variants, so each sword clash picks one of indices 0 to 6.
    /// </summary>
    public static string[] sword_sword_Effects = {"SoundEffects/Sword_Sword_1",
            "SoundEffects/Sword_Sword_2",
            "SoundEffects/Sword_Sword_3",
            "SoundEffects/Sword_Sword_4",
            "SoundEffects/Sword_Sword_5",
            "SoundEffects/Sword_Sword_6",
            "SoundEffects/Sword_Sword_7"};

    public static string[] shield_arrow_Effects = {"SoundEffects/Shield_Arrow_1",
            "SoundEffects/Shield_Arrow_2",
            "SoundEffects/Shield_Arrow_3",
            "SoundEffects/Shield_Arrow_4",
            "SoundEffects/Shield_Arrow_5"};

    /// <summary>
    /// A single-path array always loads the same clip; Kill and Stab both resolve to the same path.
    /// </summary>
    public static string[] arrow_Effects = {"SoundEffects/Bow_1"};

    public static string[] kill_Effects = {"SoundEffects/Stab_1"};

    public static string[] slashWound_Effects = {"SoundEffects/Arrow_1",
            "SoundEffects/Arrow_2"};

    public static string[] arrowImpact_Effects = {"SoundEffects/ArrowImpact" };

    public static string[] crossbow_Effects = {"SoundEffects/Crossbow_1",
            "SoundEffects/Crossbow_2",
            "SoundEffects/Crossbow_3",
            "SoundEffects/Crossbow_4",
            "SoundEffects/Crossbow_5",
            "SoundEffects/Crossbow_6",
            "SoundEffects/Crossbow_7",
            "SoundEffects/Crossbow_8",
            "SoundEffects/Crossbow_9"};

    public static string[] stab_Effects = {"SoundEffects/Stab_1",};

    public static string[] catapultpojectile_Metal_Effects = {"SoundEffects/CatapultProjectile_Metal" };
    public static string[] catapultpojectile_Impact_Effects = { "SoundEffects/CatapultProjectile_Impact" };
    public static string[] catapult_Shot_Effects = {"SoundEffects/Catapult_Shot"};
    public static string[] hwacha_Shot_Effects = {"SoundEffects/Hwacha_Shot"};
    public static string[] handCannon_Shot_Effects = {"SoundEffects/HandCannon_Shot"};

    public static string[] sword_wood_Effects = {"SoundEffects/Sword_Wood_1", 
        "SoundEffects/Sword_Wood_2",
        "SoundEffects/Sword_Wood_3"};


    public static string[] castle_Effects = { "SoundEffects/CastleBreak" };
    public static string[] tower_Effects = { "SoundEffects/TowerBreak" };


    /// <summary>
    /// volume is a per-call factor multiplied by Settings.soundEffectVolume; 0.5 with a global 0.8
    /// gives 0.4.
    /// </summary>
    public static void playSoundEffect(EffectType type, Vector3 position, float volume = 1f)
    {
        // With sound effects switched off, no GameObject is created at all.
        if(!Settings.soundEffects) return;

        GameObject audioSource = new GameObject("AudioSource");

        audioSource.transform.position = position;

        // The clip is loaded anew on every call, since this class keeps no reference to loaded
        // clips.
        audioSource.AddComponent<AudioSource>().clip = getAudioClip(type);
        // A clip comes back null when Resources cannot load the path or getAudioClip has no case
        // for the type; the empty object is removed at once so nothing lingers.
        if(audioSource.GetComponent<AudioSource>().clip == null){
            Debug.Log("Clip == null");
            GameObject.Destroy(audioSource);
            return;

        }
        audioSource.GetComponent<AudioSource>().volume = volume * Settings.soundEffectVolume;
        audioSource.GetComponent<AudioSource>().loop = false;
        // With Linear rolloff the sound fades from full volume at the source to silence at
        // maxDistance, which is 75 units normally, so a listener 37.5 units away hears about half.
        // Catapult shots reach twice as far.
        audioSource.GetComponent<AudioSource>().minDistance = 0;
        audioSource.GetComponent<AudioSource>().maxDistance = 75;
        if(type == EffectType.Catapult_Shot) audioSource.GetComponent<AudioSource>().maxDistance = 150;

        audioSource.GetComponent<AudioSource>().rolloffMode = AudioRolloffMode.Linear;

        // spatialBlend 1 makes the source fully 3D, so the position and distance settings take
        // effect.
        audioSource.GetComponent<AudioSource>().spatialBlend = 1f;
        audioSource.GetComponent<AudioSource>().Play();

       
        // Each call cleans up its own object once the clip's length has passed; this depends on
        // the null check above.
        GameObject.Destroy(audioSource, audioSource.GetComponent<AudioSource>().clip.length);




    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so Range(0, Length) always gives a
    /// valid index; for a three-entry array it returns 0, 1 or 2.
    /// </summary>
    public static AudioClip getAudioClip(EffectType type){
        switch (type)
        {
            case EffectType.Sword_Sword:
                return Resources.Load<AudioClip>(sword_sword_Effects[Random.Range(0, sword_sword_Effects.Length)]);
            case EffectType.Shield_Arrow:
                return Resources.Load<AudioClip>(shield_arrow_Effects[Random.Range(0, shield_arrow_Effects.Length)]);
            case EffectType.Bow:
                return Resources.Load<AudioClip>(arrow_Effects[Random.Range(0, arrow_Effects.Length)]);
            case EffectType.Kill:
                return Resources.Load<AudioClip>(kill_Effects[Random.Range(0, kill_Effects.Length)]);
            case EffectType.SlashWound:
                return Resources.Load<AudioClip>(slashWound_Effects[Random.Range(0, slashWound_Effects.Length)]);
            case EffectType.ArrowImpact:
                return Resources.Load<AudioClip>(arrowImpact_Effects[Random.Range(0, arrowImpact_Effects.Length)]);
            case EffectType.Crossbow:
                return Resources.Load<AudioClip>(crossbow_Effects[Random.Range(0, crossbow_Effects.Length)]);
            case EffectType.Stab:
                return Resources.Load<AudioClip>(stab_Effects[Random.Range(0, stab_Effects.Length)]);
            case EffectType.CatapultProjectile_Metal:
                return Resources.Load<AudioClip>(catapultpojectile_Metal_Effects[Random.Range(0, catapultpojectile_Metal_Effects.Length)]);
            case EffectType.CatapultProjectile_Impact:
                return Resources.Load<AudioClip>(catapultpojectile_Impact_Effects[Random.Range(0, catapultpojectile_Impact_Effects.Length)]);
            case EffectType.Catapult_Shot:
                return Resources.Load<AudioClip>(catapult_Shot_Effects[Random.Range(0, catapult_Shot_Effects.Length)]);
            case EffectType.Hwacha_Shot:
                return Resources.Load<AudioClip>(hwacha_Shot_Effects[Random.Range(0, hwacha_Shot_Effects.Length)]);
            case EffectType.HandCannon_Shot:
                return Resources.Load<AudioClip>(handCannon_Shot_Effects[Random.Range(0, handCannon_Shot_Effects.Length)]);
            case EffectType.Sword_Wood:
                return Resources.Load<AudioClip>(sword_wood_Effects[Random.Range(0, sword_wood_Effects.Length)]);
            case EffectType.castle_break:
                return Resources.Load<AudioClip>(castle_Effects[Random.Range(0, castle_Effects.Length)]);
            case EffectType.tower_break:
                return Resources.Load<AudioClip>(tower_Effects[Random.Range(0, tower_Effects.Length)]);
            default:
                return null;
        }


    }




}

/// <summary>
/// Process-wide options in static fields, defaulting to everything on, full volume and mouse
/// sensitivity 5.
/// </summary>
public static class Settings {

    public static bool music = true;
    public static bool soundEffects = true;
    public static bool blood = true;
    public static bool dismemberment = true;

    public static float musicVolume = 1.0f;
    public static float soundEffectVolume = 1.0f;

    public static float mouseSensitivity = 5.0f;
}

/*
 * Edits shared behaviour settings for a group of battle-editor units. Init filters out unsupported
 * units, hides the panel when none remain, locks every toggle when the remaining units disagree,
 * and otherwise loads the first unit's values into the toggles. Any toggle change then writes all
 * toggle states back to every unit and resizes the range circles of selected units, while Update
 * keeps the panel beside the first unit on screen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class UnitBehaviourPanel : MonoBehaviour {
    // UI
    public Toggle defaultBehaviourToggle;
    public Toggle guardModeToggle;
    public Toggle defaultRangeToggle;
    public Toggle doubleRangeToggle;
    public Toggle halfRangeToggle;
    public Toggle quarterRangeToggle;
    public Text errorText;

    public CustomBattleEditorUnit[] units;
    /// <summary>
    /// True while Init copies unit values into the toggles, so the onValueChanged events those
    /// assignments raise do not write half-loaded settings back to the units.
    /// </summary>
    bool settingToggles;

    private void Start() {
        // The default-behaviour toggle locks the range toggles while it is on and unlocks them
        // when off, before saving.
        defaultBehaviourToggle.onValueChanged.AddListener(delegate {
            if (defaultBehaviourToggle.isOn) {
                hideRangeToggles();
            } else {
                showRangeToggles();
            }

            changeSettings();
        });
        guardModeToggle.onValueChanged.AddListener(delegate {
            changeSettings();
        });
        defaultRangeToggle.onValueChanged.AddListener(delegate {
            changeSettings();
        });
        doubleRangeToggle.onValueChanged.AddListener(delegate {
            changeSettings();
        });
        halfRangeToggle.onValueChanged.AddListener(delegate {
            changeSettings();
        });
        quarterRangeToggle.onValueChanged.AddListener(delegate {
            changeSettings();
        });
    }

    private void Update() {
        if (units != null && units.Length > 0) {
            // Places the panel at the first unit's screen position shifted right by the panel's
            // own width; WorldToScreenPoint gives pixels, written into anchoredPosition as they
            // are.
            Vector3 pos = Camera.main.WorldToScreenPoint(units[0].transform.position);
            pos.x += gameObject.GetComponent<RectTransform>().sizeDelta.x;
            gameObject.GetComponent<RectTransform>().anchoredPosition = pos;
        }
    }

    private void changeSettings() {
        var editor = FindObjectOfType<CustomBattleEditor>();

        if(settingToggles) {
            return;
        }

        if (units == null || units.Length == 0) {
            return;
        }

        // Every unit receives all six toggle states, so several range flags can be stored together
        // and the order of checks below decides which one counts.
        for (int i = 0; i < units.Length; i++) {
            units[i].defaultBehaviour = defaultBehaviourToggle.isOn;
            units[i].guardMode = guardModeToggle.isOn;
            units[i].defaultRange = defaultRangeToggle.isOn;
            units[i].doubleRange = doubleRangeToggle.isOn;
            units[i].halfRange = halfRangeToggle.isOn;
            units[i].quaterRange = quarterRangeToggle.isOn;

            // Range circles are indexed in parallel with editor.selectedUnits, so circle q belongs
            // to selected unit q.
            for(int q = 0; q < editor.selectedUnits.Length; q++) {
                if(units[i].gameObject == editor.selectedUnits[q]) {
                    float followDist = units[i].GetComponent<AI>().followDistance;

                    // Range scaling applies only in guard mode to units without Distance_AI,
                    // checked as double, half, then quarter; e.g. followDistance 3 with halfRange
                    // gives 1.5 and a circle scale of 150 on x and y.
                    if(units[i].guardMode && units[i].GetComponent<Distance_AI>() == null) {
                        if(units[i].doubleRange) {
                            followDist *= 2;
                        } else if(units[i].halfRange) {
                            followDist *= 0.5f;
                        } else if (units[i].quaterRange) {
                            followDist *= 0.25f;
                        }
                    }

                    // The circle's z scale stays at 100 while x and y follow 100 times the follow
                    // distance.
                    editor.unitRangeCircles[q].transform.localScale = new Vector3(followDist * 100, followDist * 100, 100);
                }
            }
        }
    }

    /// <summary>
    /// Loads a new selection into the panel; interactivity and the error text are reset first so a
    /// previous mismatched selection does not leave the panel locked.
    /// </summary>
    public void Init(CustomBattleEditorUnit[] units) {
        // reset UI
        errorText.gameObject.SetActive(false);
        defaultBehaviourToggle.interactable = true;
        guardModeToggle.interactable = true;
        defaultRangeToggle.interactable = true;
        doubleRangeToggle.interactable = true;
        halfRangeToggle.interactable = true;
        quarterRangeToggle.interactable = true;

        // An empty or null selection clears the stored units and hides the panel.
        if (units == null || units.Length == 0) {
            this.units = null;
            gameObject.SetActive(false);
            return;
        }

        // remove unusable units
        for(int i = 0; i < units.Length; i++) {
            // Excluded units are set to null in the passed array itself, which the caller also
            // sees, and are skipped by the compare below.
            if(units[i] == null) {
                continue;
            }

            // exclude custom objects
            if (units[i].GetComponent<CustomBattleCustomObject>() != null) {
                units[i] = null;
            // exclude siege engines
            } else if(units[i].GetComponent<Catapult_AI>() != null ||
                units[i].GetComponent<Ballista_AI>() != null ||
                units[i].GetComponent<Hwacha_AI>() != null ||
                units[i].name.Contains("Enemy_King")) {
                units[i] = null;
                // exclude armor bones
            } else if (units[i].GetComponent<CharacterArmorBones>() != null) {
                units[i] = null;
            } else {
                try {
                    // Every unit is compared against the first one not excluded; any exception here
                    // is swallowed and that unit is treated as matching.
                    if(units[i] != null && !units.First(n => n != null).equalBehaviourValues(units[i])) {
                        // On a mismatch the panel stays visible with the error shown and all
                        // toggles locked; the stored units keep every non-null entry, including
                        // later ones that were never filtered.
                        errorText.gameObject.SetActive(true);
                        defaultBehaviourToggle.interactable = false;
                        guardModeToggle.interactable = false;
                        defaultRangeToggle.interactable = false;
                        doubleRangeToggle.interactable = false;
                        halfRangeToggle.interactable = false;
                        quarterRangeToggle.interactable = false;
                        this.units = units.Where(n => n != null).ToArray();
                        return;
                    }
                } catch {

                }
            }
        }

        // Compacts the array by dropping the excluded entries.
        this.units = units.Where(n => n != null).ToArray();

        // no units left
        if (this.units.All(n => n == null)) {
            gameObject.SetActive(false);
            return;
        }

        // Setting isOn raises onValueChanged, including the default-behaviour listener; this flag
        // makes changeSettings return early during the six assignments.
        settingToggles = true;

        // set UI
        defaultBehaviourToggle.isOn = this.units[0].defaultBehaviour;
        guardModeToggle.isOn = this.units[0].guardMode;
        defaultRangeToggle.isOn = this.units[0].defaultRange;
        doubleRangeToggle.isOn = this.units[0].doubleRange;
        halfRangeToggle.isOn = this.units[0].halfRange;
        quarterRangeToggle.isOn = this.units[0].quaterRange;

        settingToggles = false;

        // Range toggle locking is applied here as well, since the listener may not fire when a
        // toggle's value does not change.
        if (defaultBehaviourToggle.isOn) {
            hideRangeToggles();
        } else {
            showRangeToggles();
        }
    }

    /// <summary>
    /// Locks the four range toggles without changing their values.
    /// </summary>
    private void hideRangeToggles() {
        defaultRangeToggle.interactable = false;
        doubleRangeToggle.interactable = false;
        halfRangeToggle.interactable = false;
        quarterRangeToggle.interactable = false;
    }
    private void showRangeToggles() {
        defaultRangeToggle.interactable = true;
        doubleRangeToggle.interactable = true;
        halfRangeToggle.interactable = true;
        quarterRangeToggle.interactable = true;
    }
}

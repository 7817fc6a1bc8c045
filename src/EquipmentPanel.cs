/*
 * Builds a weapon and shield picker from the WeaponDatabase asset and reports the chosen prefabs
 * and armor toggles to listeners. Awake copies the database into weapons and shields, appends a
 * None entry to each, sorts the weapons by type, and collects into currentAllowedIds the weapon
 * indices that fit the category chosen on uiSwitch. The weapon arrows cycle listIndex through that
 * filtered list, and the shield arrows cycle s_Index through all shields. Each change then raises
 * OnValueChanged and redraws the icons and labels. The static getters rebuild the same arrays, so
 * a stored w_Index or s_Index maps back to a prefab or type without a panel instance.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public class EquipmentPanel : MonoBehaviour
{
    /// <summary>
    /// Display entry that pairs a prefab with its icon, name and weapon type; the None entries
    /// carry a null prefab.
    /// </summary>
    [System.Serializable]
    public class EquipmentObject
    {
        public GameObject prefab;
        public Sprite icon;
        public string name;
        public WeaponDatabase.Weapon.WType type;

        public EquipmentObject(GameObject prefab, Sprite icon, string name, WeaponDatabase.Weapon.WType type)
        {
            this.prefab = prefab;
            this.icon = icon;
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// Used for shields; type keeps the enum's default value, which is never read for shields
        /// since filterAllowedIds only looks at weapons.
        /// </summary>
        public EquipmentObject(GameObject prefab, Sprite icon, string name)
        {
            this.prefab = prefab;
            this.icon = icon;
            this.name = name;
        }

        public EquipmentObject()
        {
        }
    }

    public delegate void EquipmentPanelEvent();

    /// <summary>
    /// Raised after weapon, shield, category or armor changes; every place that raises it first
    /// checks for no subscribers.
    /// </summary>
    public event EquipmentPanelEvent OnValueChanged;

    [Header("Background_Melee")]
    public Image weaponImage;
    public Image shieldImage;
    public Text weaponText;
    public Text shieldText;

    [HideInInspector]
    public EquipmentObject[] weapons;
    [HideInInspector]
    public EquipmentObject[] shields;

    [HideInInspector]
    public int w_Index;
    [HideInInspector]
    public int s_Index;

    public Button wUpButton;
    public Button wDownButton;
    public Button sUpButton;
    public Button sDownButton;

    [Header("ArmorUI")]
    public Toggle helmetToggle;
    public Toggle chestPlateToggle;
    public Toggle heavyChestPlateToggle;
    public Toggle armPlateToggle;
    public Toggle legPlateToggle;

    [Header("ControlUI")]
    public UI_SwitchThree uiSwitch;
    /// <summary>
    /// Position of the selection inside currentAllowedIds; after cycling, w_Index equals
    /// currentAllowedIds[listIndex].
    /// </summary>
    private int listIndex;
    /// <summary>
    /// Ascending indices into weapons allowed by the current category, including the All-typed None
    /// entry whenever the switch is 0, 1 or 2.
    /// </summary>
    private List<int> currentAllowedIds = new List<int>();

    private void Awake()
    {
        //LOAD WEAPON DATABASE
        WeaponDatabase.Weapon[] dbWeapons = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase").weapons;
        WeaponDatabase.Shield[] dbShields = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase").shields;

        // One slot more than the database so the None entry can go into the last index below.
        weapons = new EquipmentObject[dbWeapons.Length + 1];
        shields = new EquipmentObject[dbShields.Length + 1];

        for (int i = 0; i < weapons.Length - 1; i++)
        {
            weapons[i] = new EquipmentObject(dbWeapons[i].prefab, dbWeapons[i].icon, dbWeapons[i].name, dbWeapons[i].type);
        }

        for (int i = 0; i < shields.Length - 1; i++)
        {
            shields[i] = new EquipmentObject(dbShields[i].prefab, dbShields[i].icon, dbShields[i].name);
        }

        // The None weapon has no prefab and type All, so filterAllowedIds admits it in every
        // category.
        weapons[weapons.Length - 1] = new EquipmentObject(null, Resources.Load<Sprite>("UI/Equipment/Equipment_None"), "None", WeaponDatabase.Weapon.WType.All);
        shields[shields.Length - 1] = new EquipmentObject(null, Resources.Load<Sprite>("UI/Equipment/Equipment_Shield_None"), "None");

        // OrderBy on a bool puts false before true and keeps equal items in order, so this chain
        // yields types outside these four first, then All, Siege, Distance and finally Melee, each
        // group in database order. Example: Sword (Melee), Bow (Distance), None (All) becomes
        // None, Bow, Sword.
        weapons = weapons.OrderBy(n => n.type == WeaponDatabase.Weapon.WType.Melee)
            .ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Distance)
            .ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Siege)
            .ThenBy(n => n.type == WeaponDatabase.Weapon.WType.All).ToArray();

        // Must run before the initial Sword lookup, since trySelectWeaponByName searches only
        // currentAllowedIds.
        filterAllowedIds();

        uiSwitch.onValueChanged.AddListener(delegate
        {
            filterAllowedIds();
            UpdateLayout();
            // filterAllowedIds just reset listIndex to 0, so this takes the first allowed weapon
            // and the last shield (None) before the defaults below may override them.
            w_Index = currentAllowedIds[listIndex];
            s_Index = shields.Length - 1;

            // Category 0 defaults to Sword and Shield3, category 1 to Bow; a name that is not
            // found leaves the fallback above in place.
            if (uiSwitch.Value == 0)
            {
                trySelectWeaponByName("Sword");
                trySelectShieldByName("Shield3");
            }
            else if (uiSwitch.Value == 1)
            {
                trySelectWeaponByName("Bow");
            }

            updateVisuals();

            if (OnValueChanged != null)
            {
                OnValueChanged();
            }
        });

        wUpButton.onClick.AddListener(w_Down);
        wDownButton.onClick.AddListener(w_Up);
        sUpButton.onClick.AddListener(s_Up);
        sDownButton.onClick.AddListener(s_Down);

        // Armor toggles change no panel state; they only notify listeners, who read the use
        // properties.
        helmetToggle.onValueChanged.AddListener(delegate
        {
            if (OnValueChanged != null)
            {
                OnValueChanged();
            }
        });
        chestPlateToggle.onValueChanged.AddListener(delegate
        {
            if (OnValueChanged != null)
            {
                OnValueChanged();
            }
        });
        heavyChestPlateToggle.onValueChanged.AddListener(delegate
        {
            if (OnValueChanged != null)
            {
                OnValueChanged();
            }
        });
        armPlateToggle.onValueChanged.AddListener(delegate
        {
            if (OnValueChanged != null)
            {
                OnValueChanged();
            }
        });
        legPlateToggle.onValueChanged.AddListener(delegate
        {
            if (OnValueChanged != null)
            {
                OnValueChanged();
            }
        });

        // If no allowed weapon is named Sword, w_Index and listIndex stay as they are.
        trySelectWeaponByName("Sword");
        updateVisuals();
    }

    /// <summary>
    /// Null when the None entry is selected.
    /// </summary>
    public GameObject selectedWeaponPrefab
    {
        get { return weapons[w_Index].prefab; }
    }

    public GameObject selectedShieldPrefab
    {
        get { return shields[s_Index].prefab; }
    }

    /// <summary>
    /// Read from the toggle at call time, so callers always see its current state.
    /// </summary>
    public bool useHelmet
    {
        get { return helmetToggle.isOn; }
    }

    public bool useChestPlate
    {
        get { return chestPlateToggle.isOn; }
    }

    public bool useHeavyChestPlate
    {
        get { return heavyChestPlateToggle.isOn; }
    }

    public bool useArmPlate
    {
        get { return armPlateToggle.isOn; }
    }

    public bool useLegPlate
    {
        get { return legPlateToggle.isOn; }
    }

    /// <summary>
    /// Maps switch positions 0, 1 and 2 to Melee, Distance and Siege; any other value yields All.
    /// </summary>
    public WeaponDatabase.Weapon.WType currentWeaponType
    {
        get
        {
            if (uiSwitch.Value == 0)//Melee
            {
                return WeaponDatabase.Weapon.WType.Melee;
            }
            else if (uiSwitch.Value == 1)//Distance
            {
                return WeaponDatabase.Weapon.WType.Distance;
            }
            else if (uiSwitch.Value == 2)//Siege
            {
                return WeaponDatabase.Weapon.WType.Siege;
            }

            return WeaponDatabase.Weapon.WType.All;
        }
    }

    /// <summary>
    /// Searches only the allowed weapons and takes the first exact, case-sensitive name match,
    /// setting both listIndex and w_Index; no match changes nothing.
    /// </summary>
    public void trySelectWeaponByName(string name)
    {
        for (int i = 0; i < currentAllowedIds.Count; i++)
        {
            if (weapons[currentAllowedIds[i]].name == name)
            {
                listIndex = i;
                w_Index = currentAllowedIds[i];
                break;
            }
        }
    }

    /// <summary>
    /// Selects the first allowed All-typed entry, which is the None entry built in Awake unless the
    /// database also holds All-typed weapons.
    /// </summary>
    public void trySelectNoneWeapon()
    {
        for (int i = 0; i < currentAllowedIds.Count; i++)
        {
            if (weapons[currentAllowedIds[i]].type == WeaponDatabase.Weapon.WType.All)
            {
                listIndex = i;
                w_Index = currentAllowedIds[i];
                break;
            }
        }
    }

    /// <summary>
    /// Searches every shield, not a filtered list, and leaves s_Index unchanged when no name
    /// matches.
    /// </summary>
    public void trySelectShieldByName(string name)
    {
        for (int i = 0; i < shields.Length; i++)
        {
            if (shields[i].name == name)
            {
                s_Index = i;
                break;
            }
        }
    }

    /// <summary>
    /// Matches the literal name None, so a database shield with that name would be found before the
    /// appended entry.
    /// </summary>
    public void trySelectNoneShield()
    {
        for (int i = 0; i < shields.Length; i++)
        {
            if (shields[i].name == "None")
            {
                s_Index = i;
                break;
            }
        }
    }

    /// <summary>
    /// The shield image, label and arrows are shown only for category 0.
    /// </summary>
    private void UpdateLayout()
    {
        if (uiSwitch.Value == 0)
        {
            shieldImage.gameObject.SetActive(true);
            shieldText.gameObject.SetActive(true);
            sUpButton.gameObject.SetActive(true);
            sDownButton.gameObject.SetActive(true);
        }
        else
        {
            shieldImage.gameObject.SetActive(false);
            shieldText.gameObject.SetActive(false);
            sUpButton.gameObject.SetActive(false);
            sDownButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the list from scratch and resets listIndex to 0; a switch value outside 0 to 2
    /// leaves the list empty.
    /// </summary>
    private void filterAllowedIds()
    {
        currentAllowedIds.Clear();
        listIndex = 0;

        for (int i = 0; i < weapons.Length; i++)
        {
            if (weapons[i] != null)
            {
                if (uiSwitch.Value == 0)//Melee
                {
                    if (weapons[i].type == WeaponDatabase.Weapon.WType.Melee || weapons[i].type == WeaponDatabase.Weapon.WType.All)
                    {
                        currentAllowedIds.Add(i);
                    }
                }
                else if (uiSwitch.Value == 1)//Distance
                {
                    if (weapons[i].type == WeaponDatabase.Weapon.WType.Distance || weapons[i].type == WeaponDatabase.Weapon.WType.All)
                    {
                        currentAllowedIds.Add(i);
                    }
                }
                else if (uiSwitch.Value == 2)//Siege
                {
                    if (weapons[i].type == WeaponDatabase.Weapon.WType.Siege || weapons[i].type == WeaponDatabase.Weapon.WType.All)
                    {
                        currentAllowedIds.Add(i);
                    }
                }
            }
        }
    }

    public void UpdateVisuals()
    {
        updateVisuals();
    }

    /// <summary>
    /// Advances through the allowed list with wrap-around: with three allowed entries, listIndex 2
    /// becomes 0. Listeners are notified before the icons are redrawn.
    /// </summary>
    public void w_Down()
    {
        listIndex++;

        if (listIndex > currentAllowedIds.Count - 1)
        {
            listIndex = 0;
        }

        w_Index = currentAllowedIds[listIndex];

        if (OnValueChanged != null)
        {
            OnValueChanged();
        }

        updateVisuals();
    }

    /// <summary>
    /// Steps backward through the allowed list, wrapping from 0 to the last position.
    /// </summary>
    public void w_Up()
    {
        listIndex--;

        if (listIndex < 0)
        {
            listIndex = currentAllowedIds.Count - 1;
        }

        w_Index = currentAllowedIds[listIndex];

        if (OnValueChanged != null)
        {
            OnValueChanged();
        }

        updateVisuals();
    }

    /// <summary>
    /// Cycles through all shields, including None, whatever the category.
    /// </summary>
    public void s_Down()
    {
        s_Index++;

        if (s_Index > shields.Length - 1)
        {
            s_Index = 0;
        }

        if (OnValueChanged != null)
        {
            OnValueChanged();
        }

        updateVisuals();
    }

    public void s_Up()
    {
        s_Index--;

        if (s_Index < 0)
        {
            s_Index = shields.Length - 1;
        }

        if (OnValueChanged != null)
        {
            OnValueChanged();
        }

        updateVisuals();
    }

    /// <summary>
    /// Each label is the word Weapon or Shield, a line break, then the spaced name in parentheses.
    /// </summary>
    void updateVisuals()
    {
        weaponImage.sprite = weapons[w_Index].icon;
        weaponText.text = "Weapon" + "\n" + "(" + buildName(weapons[w_Index].name) + ")";

        shieldImage.sprite = shields[s_Index].icon;
        shieldText.text = "Shield" + "\n" + "(" + buildName(shields[s_Index].name) + ")";
    }

    /// <summary>
    /// Example: ShortSword becomes Short Sword, while Shield3 is unchanged because digits are not
    /// upper case; a leading capital never gets a space.
    /// </summary>
    private string buildName(string source)
    {
        //Create a new string which we append the new, correct string and start it off with nothing.
        string newString = string.Empty;

        //Start a loop of the length of the string. (So it keeps going until it reaches the end of the original string) 
        for (int i = 0; i < source.Length; i++)
        {
            //Sees whether the current letter is upper case
            if (char.IsUpper(source[i]) && i != 0)
            {
                //If it is upper case, it adds the string containing a space and the current character which is upper case.
                newString += " " + source.Substring(i, 1);
            }
            else
            {
                //If it is not upper case, it simply adds the character to newString.
                newString += source.Substring(i, 1);
            }
        }

        //Return the newString containing the new spaces.
        return newString;
    }

    public void close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Lets other code notify listeners without changing any selection.
    /// </summary>
    public void invokeEventFromOutside()
    {
        if (OnValueChanged != null)
        {
            OnValueChanged();
        }
    }

    /// <summary>
    /// Rebuilds and sorts the weapons exactly as Awake does, so an index taken from w_Index maps to
    /// the same prefab while the database is unchanged; -1 means no weapon and returns null, and
    /// other out-of-range indices throw.
    /// </summary>
    public static GameObject getWeaponFromIndex(int index)
    {
        if (index == -1)
        {
            return null;
        }

        WeaponDatabase.Weapon[] dbWeapons = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase").weapons;

        EquipmentObject[] weapons = new EquipmentObject[dbWeapons.Length + 1];

        for (int i = 0; i < weapons.Length - 1; i++)
        {
            weapons[i] = new EquipmentObject(dbWeapons[i].prefab, dbWeapons[i].icon, dbWeapons[i].name, dbWeapons[i].type);
        }

        weapons[weapons.Length - 1] = new EquipmentObject(null, Resources.Load<Sprite>("UI/Equipment/Equipment_None"), "None", WeaponDatabase.Weapon.WType.All);

        weapons = weapons.OrderBy(n => n.type == WeaponDatabase.Weapon.WType.Melee)
            .ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Distance)
            .ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Siege)
            .ThenBy(n => n.type == WeaponDatabase.Weapon.WType.All).ToArray();

        return weapons[index].prefab;
    }

    /// <summary>
    /// Shields are left unsorted, as in Awake, so the index follows database order with None last;
    /// -1 returns null.
    /// </summary>
    public static GameObject getShieldFromIndex(int index)
    {
        if (index == -1)
        {
            return null;
        }

        WeaponDatabase.Shield[] dbShields = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase").shields;

        EquipmentObject[] shields = new EquipmentObject[dbShields.Length + 1];

        for (int i = 0; i < shields.Length - 1; i++)
        {
            shields[i] = new EquipmentObject(dbShields[i].prefab, dbShields[i].icon, dbShields[i].name);
        }

        shields[shields.Length - 1] = new EquipmentObject(null, Resources.Load<Sprite>("UI/Equipment/Equipment_Shield_None"), "None");

        return shields[index].prefab;
    }

    /// <summary>
    /// Same rebuild as getWeaponFromIndex but returns the entry's type; -1 yields All.
    /// </summary>
    public static WeaponDatabase.Weapon.WType getWeaponTypeFromIndex(int index)
    {
        if (index == -1)
        {
            return WeaponDatabase.Weapon.WType.All;
        }

        WeaponDatabase.Weapon[] dbWeapons = Resources.Load<WeaponDatabase>("CustomAssets/WeaponDatabase").weapons;

        EquipmentObject[] weapons = new EquipmentObject[dbWeapons.Length + 1];

        for (int i = 0; i < weapons.Length - 1; i++)
        {
            weapons[i] = new EquipmentObject(dbWeapons[i].prefab, dbWeapons[i].icon, dbWeapons[i].name, dbWeapons[i].type);
        }

        weapons[weapons.Length - 1] = new EquipmentObject(null, Resources.Load<Sprite>("UI/Equipment/Equipment_None"), "None", WeaponDatabase.Weapon.WType.All);

        weapons = weapons.OrderBy(n => n.type == WeaponDatabase.Weapon.WType.Melee)
            .ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Distance)
            .ThenBy(n => n.type == WeaponDatabase.Weapon.WType.Siege)
            .ThenBy(n => n.type == WeaponDatabase.Weapon.WType.All).ToArray();

        return weapons[index].type;
    }
}

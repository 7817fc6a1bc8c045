/*
 * Drives the on-screen game interface: a crosshair tinted while the right mouse button is held,
 * prompts for picking up weapons and shields, a bow crosshair, a timed key notice, a reload fill
 * bar and a siege weapon prompt. Other components call the public show and hide methods. Start
 * hides every optional element first, so nothing appears until a caller asks for it. It also
 * stores the bow crosshair's starting anchored position, so cameraViewChanged can restore it after
 * centring it for first-person view.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour {

    //Crosshair
    [Header("Crosshair")]
    public Image crosshair;
    public Color crosshairDefaultColor;
    public Color crosshairAimColor;

    //PickupNotice
    [Header("PickupNote")]
    public Image pickUpNotice;
    public Text pickUpText;
    public Image pickUpShieldNotice;
    public Text pickUpShieldText;

    //BowCrosshair
    [Header("BowCrosshair")]
    public Image bowCrosshair;
    /// <summary>
    /// Read in Start; cameraViewChanged puts the bow crosshair back here for any view other than
    /// first-person.
    /// </summary>
    private Vector2 originalBowCrosshairPos;

    //KeyNotice
    [Header("KeyNotice")]
    public GameObject keyNotice;

    //ReloadProgress
    [Header("ReloadProgress")]
    public GameObject reloadBackground;
    public Image reloadProgress;

    //Siege weapon noice
    [Header("SiegeWeaponNote")]
    public GameObject siegeNoticeBackground;
    public Text siegeNoticeText;

    // Use this for initialization
    void Start () {
        //PickupNotice not displayed at beginning
        hidePickupInfo();
        hidePickupShieldInfo();

        //Bow Crosshair not displayed at the beginning
        hideBowCrosshair();

        //Reload bar not display at the beginning
        hideReloadInfo();

        //Siege weapon notice not displayed at the beginning
        hideSiegeInfo();

        //KeyNotice not displayed at the beginning
        keyNotice.SetActive(false);

        // Read after hideBowCrosshair. A RectTransform keeps its anchored position while its
        // GameObject is inactive, so this is still the layout position.
        originalBowCrosshairPos = bowCrosshair.GetComponent<RectTransform>().anchoredPosition;
	}
	
	// Update is called once per frame
	void Update () {
        // GetKey is true on every frame the button is held, so the aim colour lasts as long as the
        // hold and reverts on the first frame after release.
        if(Input.GetKey(KeyCode.Mouse1))
        {
            crosshair.color = crosshairAimColor;
        }
        else
        {
            crosshair.color = crosshairDefaultColor;
        }
    }

    public void showPickupInfo(Weapon weapon)
    {
        // Both the background object and the text component are switched on here, and
        // hidePickupInfo switches both off again.
        pickUpNotice.gameObject.SetActive(true);
        pickUpText.enabled = true;
        
        pickUpText.text = "Press E to pick up " + weapon.gameObject.name;
    }

    public void hidePickupInfo()
    {
        pickUpNotice.gameObject.SetActive(false);
        pickUpText.enabled = false;
    }

    public void showPickupShieldInfo(Shield shield)
    {
        pickUpShieldNotice.gameObject.SetActive(true);
        pickUpShieldText.enabled = true;

        pickUpShieldText.text = "Press Q to pick up " + shield.gameObject.name;
    }

    public void hidePickupShieldInfo()
    {
        pickUpShieldNotice.gameObject.SetActive(false);
        pickUpShieldText.enabled = false;
    }

    public void showBowCrosshair()
    {
        bowCrosshair.gameObject.SetActive(true);
    }

    public void hideBowCrosshair()
    {
        bowCrosshair.gameObject.SetActive(false);
    }

    public void showKeyNotice()
    {
        keyNotice.SetActive(true);
        // Each call schedules its own hide two seconds later. A second call within that window
        // does not cancel the first, so the notice can vanish sooner than two seconds after the
        // latest call.
        Invoke("hideKeyNotice", 2f);
    }

    private void hideKeyNotice()
    {
        keyNotice.SetActive(false);
    }

    public void showReloadInfo(float currentValue, float startValue)
    {
        reloadBackground.SetActive(true);

        // The fill rises from 0 to 1 as currentValue counts down to zero. For example, current 1.5
        // of start 3 gives 1 - 0.5 = 0.5.
        reloadProgress.fillAmount = (1 - (currentValue / startValue));
    }

    public void hideReloadInfo()
    {
        reloadBackground.SetActive(false);
    }

    public void showSiegeInfo(bool enter, string siegeWeaponName)
    {
        siegeNoticeBackground.SetActive(true);
        // enter true offers to use the weapon, and false offers to leave it.
        siegeNoticeText.text = enter ? "Press G to use " + siegeWeaponName : "Press G to leave " + siegeWeaponName;
    }

    public void hideSiegeInfo()
    {
        siegeNoticeBackground.SetActive(false);
    }

    public void cameraViewChanged(bool isFps)
    {
        // First-person view centres the bow crosshair on its anchor. Any other view returns it to
        // the offset stored in Start.
        if (isFps)
        {
            bowCrosshair.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 0.0f);
        }
        else
        {
            bowCrosshair.GetComponent<RectTransform>().anchoredPosition = originalBowCrosshairPos;
        }
    }

}

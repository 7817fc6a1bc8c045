/*
 * Counts nearby units of each team every frame and moves captureState towards +1 for blue or -1
 * for red. The rate grows with the size of the majority. The resulting owner then picks the flag's
 * material from the ConquestGamePanel found at Start.
 */
using UnityEngine;

public class ConquestFlag : MonoBehaviour {

    //----------
    //Variables
    //----------

    public int blue;
    public int red;

    public enum Owner { Neutral, Blue, Red }
    public Owner owner;

    /// <summary>
    /// -1 means fully red, 0 means even and +1 means fully blue.
    /// </summary>
    [Range(-1, 1)]
    public float captureState;

    public bool playerIsInRange;
    public bool isChanging;

	private SkinnedMeshRenderer flag;
	//-----------
	//References
	//-----------

	private ConquestGamePanel conquestGamePanel;

	//---------------//
	//Unity Functions
	//---------------//

	void Start() {
        this.owner = Owner.Neutral;
		conquestGamePanel = FindObjectOfType<ConquestGamePanel> ();

    

		flag=gameObject.GetComponentInChildren<SkinnedMeshRenderer> ();
	}

	void Update() {
        playerIsInRange = false;
        isChanging = false;

        // The third argument is a layer mask: the bit of the units' movement collider layer.
        var units = Physics.OverlapSphere(this.gameObject.transform.position, 20f, 1 << LayerMask.NameToLayer("Character_MovementCollider"));

        //How many Units of each team are around the flag
        int blueUnits = 0, redUnits = 0;

        for (int i = 0; i < units.Length; i++) {
            if (units[i].GetComponent<Unit>() != null) {
				// Units that have an Empty_AI component are ignored in the count.
				if (units [i].GetComponent<Empty_AI> () != null)
					continue;
				// Any unit that is not Blue counts for red.
				if (units [i].GetComponent<Unit> ().unitType == Unit.UnitType.Blue)
					blueUnits++;
				else
					redUnits++;
            }

            // This check is separate from the Unit check, so any collider with a
            // CharacterMovementController marks the player as in range.
            if (units[i].GetComponent<CharacterMovementController>() != null)
                playerIsInRange = true;
        }

        this.blue = blueUnits;
        this.red = redUnits;

        if (blueUnits > redUnits && captureState != 1) {
            var delta = Mathf.Abs(blueUnits - redUnits);
            // For example, with 3 blue units, 1 red unit and flagCaptureTime 10, delta is 2, so
            // the state rises by 0.2 per second and goes from 0 to 1 in 5 seconds.
            captureState += delta * (Time.deltaTime / ConquestData.flagCaptureTime);
            isChanging = true;
        }
        else if (redUnits > blueUnits && captureState != -1) {
            var delta = Mathf.Abs(redUnits - blueUnits);
            captureState -= delta * (Time.deltaTime / ConquestData.flagCaptureTime);
            isChanging = true;
        }

        // Clamping keeps the state exactly at ±1 at its limits, which lets the != 1 and != -1
        // tests stop further change.
        this.normalizedCaptureState();

        // A neutral flag is claimed only at a full ±1, but an owned flag turns neutral as soon as
        // the state crosses 0.
        switch (owner) {
            case Owner.Neutral:
                if (captureState >= 1) {
                    owner = Owner.Blue;
					setMaterial ();
                }
                else if (captureState <= -1) {
                    owner = Owner.Red;
					setMaterial ();
				}
                break;

            case Owner.Blue:
                if (captureState <= 0) {
                    owner = Owner.Neutral;
					setMaterial ();
				}
                break;

            case Owner.Red:
                if (captureState >= 0) {
                    owner = Owner.Neutral;
					setMaterial ();
				}
                break;
        }
	}
	  

	void normalizedCaptureState()
	{
		captureState=Mathf.Clamp (captureState, -1f, 1f);
	}

	/// <summary>
	/// Uses the flag renderer and panel that Start found, so it must not run before Start.
	/// </summary>
	void setMaterial(){
		switch (owner) {

		case Owner.Neutral:
			flag.sharedMaterial = conquestGamePanel.neutralFlagMaterial;
			break;
		case Owner.Blue:
			flag.sharedMaterial = conquestGamePanel.blueFlagMaterial;
			break;
		case Owner.Red:
			flag.sharedMaterial = conquestGamePanel.redFlagMaterial;
			break;

		}
	}	
}

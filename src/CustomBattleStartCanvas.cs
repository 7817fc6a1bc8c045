/*
 * Builds a custom battle when the scene starts. It stops time, reads the data stored in
 * CustomBattleEditorRuntimeData and generates terrain. It then spawns every placed object by id,
 * arming the player character with a weapon, siege weapon, shield and armor. After spawning it
 * chooses between the player view and a spectate camera at the saved pose, configures EndGamePanel
 * for the game mode and starts the UnitManager. Time stays stopped until startGame sets the time
 * scale to 1 and destroys this canvas.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class CustomBattleStartCanvas : MonoBehaviour
{
	[Header("Scene Objects")]
	public RandomEnvironmentGenerator environmentGenerator;
	public TimeController timeController;
	public PauseMenu pauseMenu;
	public EndGamePanel endGamePanel;
	public UnityEngine.Camera sceneCamera;
	public UnitManager unitManager;

	private void Start()
	{
		prepareGame();
	}

	/// <summary>
	/// Requires CustomBattleEditorRuntimeData.prepareBattleData to have run earlier; otherwise
	/// battleData is null and the first field access throws.
	/// </summary>
	private void prepareGame()
	{
		// Spawned units cannot act until startGame restores the time scale.
		timeController.stopTime();



		bool useSpectateCamera = false;
		GameObject target = null, king = null;

		var battleData = CustomBattleEditorRuntimeData.currentBattleData;
		var units = CustomBattleEditorRuntimeData.unitDictionary;
		// The indices may be -1; whatever the lookups return, only non-null prefabs are
		// instantiated below.
		var weaponPrefab = EquipmentPanel.getWeaponFromIndex(battleData.weaponPrefabIndex);
		var shieldPrefab = EquipmentPanel.getShieldFromIndex(battleData.shieldPrefabIndex);
		System.Random rng = new System.Random();
		// OrderBy on a bool puts false first: ids below 10000 come before ids of 10000 or more,
		// each group shuffled by a random key. For example, ids [10001, 5, -2, 7] become -2, 5 and
		// 7 in some order, then 10001. The result is written back, so the shared battle data is
		// reordered too.
		battleData.objects = battleData.objects.OrderBy(n => (n.id >= 10000)).ThenBy(n => rng.Next()).ToArray();

		// Terrain is created before any object is spawned, so the tree search for castles below
		// runs against the generated environment.
		environmentGenerator.createEnvironment(battleData.terrainData.flat, battleData.terrainData.placeGrass, battleData.terrainData.placeRocks, battleData.terrainData.placeTrees,
			battleData.terrainData.terrainType, battleData.terrainData.seed, battleData.terrainData.weather);

		for(int i=0; i < battleData.objects.Length; i++)
		{
			// Only the last target spawned is kept in target, which game mode 1 uses.
			if(battleData.objects[i].id == -1)
			{
				target = GameObject.Instantiate(CustomBattleEditorRuntimeData.targetPrefab, battleData.objects[i].pos.UnityVector3, Quaternion.Euler(battleData.objects[i].rot.UnityVector3));
			}
			else if(battleData.objects[i].id == -2)
			{
				GameObject characterObject = GameObject.Instantiate(CustomBattleEditorRuntimeData.characterPrefab, battleData.objects[i].pos.UnityVector3, Quaternion.Euler(battleData.objects[i].rot.UnityVector3));
				// A placed character switches off the scene camera and spectate setup after the
				// loop.
				useSpectateCamera = true;



				CharacterBodyParts bodyParts = characterObject.GetComponent<CharacterBodyParts>();
				// The right-hand item is removed only when a replacement weapon exists. A weapon
				// flagged ignoreOtherWeaponHit is deactivated rather than destroyed.
				if(bodyParts.rightHand.transform.childCount > 0 && weaponPrefab != null && bodyParts.rightHand.transform.GetChild(0).gameObject.GetComponent<Weapon>() != null)
				{
					if(bodyParts.rightHand.transform.GetChild(0).gameObject.GetComponent<Weapon>().ignoreOtherWeaponHit)
					{
						bodyParts.rightHand.transform.GetChild(0).gameObject.SetActive(false);
					}
					else
					{
						UnityEngine.Object.Destroy(bodyParts.rightHand.transform.GetChild(0).gameObject);
					}
				}
				// Any left-hand item is destroyed, whether or not a shield is configured.
				if(bodyParts.leftHand.transform.childCount > 0)
				{
					UnityEngine.Object.Destroy(bodyParts.leftHand.transform.GetChild(0).gameObject);
				}

				if(weaponPrefab != null)
				{
					// Siege weapons are placed by snapping the character to the weapon's
					// unitTargetPos. The weapon's own Unit is then removed, and the character's
					// Unit takes control.
					if(weaponPrefab.GetComponent<Catapult_AI>() != null || weaponPrefab.GetComponent<Hwacha_AI>() != null || weaponPrefab.GetComponent<Ballista_AI>() != null)
					{
						GameObject weaponObj = GameObject.Instantiate(weaponPrefab);

						if(weaponObj.GetComponent<Ballista_AI>() != null)
						{
							weaponObj.GetComponent<Ballista_AI>().dontSpawnUnit = true;

							weaponObj.transform.position = characterObject.transform.position;
							// Each siege type uses its own yaw offset relative to the character:
							// +90 here, -105.640 for the catapult, -90 for the hwacha. A character
							// at yaw 30 gives a ballista yaw of 120.
							weaponObj.transform.rotation = Quaternion.Euler(0, characterObject.transform.rotation.eulerAngles.y + 90, 0);

							// Parenting and zeroing localPosition moves the character onto the
							// seat. SetParent(null) keeps the world pose, so the character stays
							// there once unparented.
							characterObject.transform.SetParent(weaponObj.GetComponent<Ballista_AI>().unitTargetPos.transform);
							characterObject.transform.localPosition = Vector3.zero;
							// The ballista and hwacha copy the seat's world rotation, while the
							// catapult copies its localRotation. Each then applies its own extra
							// turn.
							characterObject.transform.localRotation = weaponObj.GetComponent<Ballista_AI>().unitTargetPos.transform.rotation;
							characterObject.transform.Rotate(0, 90, 0);
							characterObject.transform.SetParent(null);

							// Object.Destroy is deferred to the end of the frame. The weapon's
							// built-in Unit is dropped so the character's Unit becomes the
							// controller.
							UnityEngine.Object.Destroy(weaponObj.GetComponent<Unit>());
							weaponObj.GetComponent<Ballista_AI>().controlUnit = characterObject.GetComponent<Unit>();

							weaponObj.GetComponent<Ballista_AI>().deactivated = true;
						}

						if(weaponObj.GetComponent<Catapult_AI>() != null)
						{
							weaponObj.GetComponent<Catapult_AI>().dontSpawnUnit = true;

							weaponObj.transform.position = characterObject.transform.position;
							weaponObj.transform.rotation = Quaternion.Euler(0, characterObject.transform.rotation.eulerAngles.y - 105.640f, 0);

							characterObject.transform.SetParent(weaponObj.GetComponent<Catapult_AI>().unitTargetPos.transform);
							characterObject.transform.localPosition = Vector3.zero;
							characterObject.transform.localRotation = weaponObj.GetComponent<Catapult_AI>().unitTargetPos.transform.localRotation;
							characterObject.transform.Rotate(0, -210, 0);
							characterObject.transform.SetParent(null);

							UnityEngine.Object.Destroy(weaponObj.GetComponent<Unit>());
							weaponObj.GetComponent<Catapult_AI>().controlUnit = characterObject.GetComponent<Unit>();

							// The seat is turned after the character has already been placed and
							// unparented, so this turn does not move the character.
							weaponObj.GetComponent<Catapult_AI>().unitTargetPos.transform.Rotate(0, -25, 0);

							weaponObj.GetComponent<Catapult_AI>().deactivated = true;
						}

						if(weaponObj.GetComponent<Hwacha_AI>() != null)
						{
							weaponObj.GetComponent<Hwacha_AI>().dontSpawnUnit = true;

							weaponObj.transform.position = characterObject.transform.position;
							weaponObj.transform.rotation = Quaternion.Euler(0, characterObject.transform.rotation.eulerAngles.y - 90, 0);

							characterObject.transform.SetParent(weaponObj.GetComponent<Hwacha_AI>().unitTargetPos.transform);
							characterObject.transform.localPosition = Vector3.zero;
							characterObject.transform.localRotation = weaponObj.GetComponent<Hwacha_AI>().unitTargetPos.transform.rotation;
							characterObject.transform.Rotate(0, -90, 0);
							characterObject.transform.SetParent(null);

							UnityEngine.Object.Destroy(weaponObj.GetComponent<Unit>());
							weaponObj.GetComponent<Hwacha_AI>().controlUnit = characterObject.GetComponent<Unit>();

							weaponObj.GetComponent<Hwacha_AI>().deactivated = true;
						}

						// The movement controller is given the siege weapon object in every siege
						// branch.
						characterObject.GetComponent<CharacterMovementController>().useSiegeWeapon = true;
						characterObject.GetComponent<CharacterMovementController>().siegeWeapon = weaponObj;
					}
					else
					{
						// Ordinary weapons are handed to the character through pickupWeapon
						// instead of being positioned here.
						GameObject weaponObj = GameObject.Instantiate(weaponPrefab);
						characterObject.GetComponent<CharacterMovementController>().pickupWeapon(weaponObj.GetComponent<Weapon>());
					}
				}

				if(shieldPrefab != null)
				{
					GameObject shieldObj = GameObject.Instantiate(shieldPrefab);
					characterObject.GetComponent<CharacterMovementController>().pickupShield(shieldObj.GetComponent<Shield>());
				}

				// Entries are read by fixed position: 0 helmet, 1 chest plate, 2 heavy chest
				// plate, 3 and 4 right and left arm, 5 and 6 right and left leg. The database
				// needs as many entries as the highest enabled index requires.
				GameObject[] armors = Resources.Load<GameObjectDatabase>("CustomAssets/ArmorDatabase").objects;

				if(battleData.useHelmet)
				{
					GameObject helmetObj = GameObject.Instantiate(armors[0]);
					helmetObj.transform.SetParent(characterObject.GetComponent<CharacterArmorBones>().head_end.transform);
					helmetObj.transform.localPosition = helmetObj.GetComponent<Armor>().defaultPosition;
					helmetObj.transform.localRotation = Quaternion.Euler(helmetObj.GetComponent<Armor>().defaultRotation);
					// SetParent keeps the world scale by adjusting localScale, so it is reset to
					// make the armor's size relative to the bone.
					helmetObj.transform.localScale = new Vector3(1, 1, 1);
				}
				if(battleData.useChestPlate)
				{
					GameObject chestPlateObj = GameObject.Instantiate(armors[1]);
					chestPlateObj.transform.SetParent(characterObject.GetComponent<CharacterArmorBones>().middle.transform);
					chestPlateObj.transform.localPosition = chestPlateObj.GetComponent<Armor>().defaultPosition;
					chestPlateObj.transform.localRotation = Quaternion.Euler(chestPlateObj.GetComponent<Armor>().defaultRotation);
					chestPlateObj.transform.localScale = new Vector3(1, 1, 1);
				}
				if(battleData.useHeavyChestPlate)
				{
					GameObject heavyChestPlateObj = GameObject.Instantiate(armors[2]);
					heavyChestPlateObj.transform.SetParent(characterObject.GetComponent<CharacterArmorBones>().middle.transform);
					heavyChestPlateObj.transform.localPosition = heavyChestPlateObj.GetComponent<Armor>().defaultPosition;
					heavyChestPlateObj.transform.localRotation = Quaternion.Euler(heavyChestPlateObj.GetComponent<Armor>().defaultRotation);
					heavyChestPlateObj.transform.localScale = new Vector3(1, 1, 1);
				}
				if(battleData.useArmPlate)
				{
					GameObject rightArmObj = GameObject.Instantiate(armors[3]);
					rightArmObj.transform.SetParent(characterObject.GetComponent<CharacterArmorBones>().rightArm.transform);
					rightArmObj.transform.localPosition = rightArmObj.GetComponent<Armor>().defaultPosition;
					rightArmObj.transform.localRotation = Quaternion.Euler(rightArmObj.GetComponent<Armor>().defaultRotation);
					rightArmObj.transform.localScale = new Vector3(1, 1, 1);

					GameObject leftArmObj = GameObject.Instantiate(armors[4]);
					leftArmObj.transform.SetParent(characterObject.GetComponent<CharacterArmorBones>().leftArm.transform);
					leftArmObj.transform.localPosition = leftArmObj.GetComponent<Armor>().defaultPosition;
					leftArmObj.transform.localRotation = Quaternion.Euler(leftArmObj.GetComponent<Armor>().defaultRotation);
					leftArmObj.transform.localScale = new Vector3(1, 1, 1);
				}
				if(battleData.useLegPlate)
				{
					GameObject rightLegObj = GameObject.Instantiate(armors[5]);
					rightLegObj.transform.SetParent(characterObject.GetComponent<CharacterArmorBones>().rightLeg.transform);
					rightLegObj.transform.localPosition = rightLegObj.GetComponent<Armor>().defaultPosition;
					rightLegObj.transform.localRotation = Quaternion.Euler(rightLegObj.GetComponent<Armor>().defaultRotation);
					rightLegObj.transform.localScale = new Vector3(1, 1, 1);

					GameObject leftLegObj = GameObject.Instantiate(armors[6]);
					leftLegObj.transform.SetParent(characterObject.GetComponent<CharacterArmorBones>().leftLeg.transform);
					leftLegObj.transform.localPosition = leftLegObj.GetComponent<Armor>().defaultPosition;
					leftLegObj.transform.localRotation = Quaternion.Euler(leftLegObj.GetComponent<Armor>().defaultRotation);
					leftLegObj.transform.localScale = new Vector3(1, 1, 1);
				}
			}
			else if(battleData.objects[i].id == -3)
			{
				// The castle is not tracked, unlike the target and king.
				GameObject.Instantiate(CustomBattleEditorRuntimeData.castlePrefab, battleData.objects[i].pos.UnityVector3, Quaternion.Euler(battleData.objects[i].rot.UnityVector3));
			}
			else if(battleData.objects[i].id == -4)
			{
				// The last king spawned is kept in king, which game mode 2 checks.
				king = GameObject.Instantiate(CustomBattleEditorRuntimeData.kingPrefab, battleData.objects[i].pos.UnityVector3, Quaternion.Euler(battleData.objects[i].rot.UnityVector3));
			}
			else
			{
				GameObject unitPrefab = null;
				// Ids missing from the dictionary are skipped without spawning anything.
				bool couldExtract = units.TryGetValue(battleData.objects[i].id, out unitPrefab);
				if(couldExtract)
				{
					GameObject unitObject = GameObject.Instantiate(unitPrefab, battleData.objects[i].pos.UnityVector3, Quaternion.Euler(battleData.objects[i].rot.UnityVector3));

					// Only ids of 10000 or more take the saved scale; other units keep their
					// prefab scale.
					if(battleData.objects[i].id >= 10000)
					{
						unitObject.transform.localScale = battleData.objects[i].scale.UnityVector3;

						if(unitObject.GetComponent<Castle>() != null)
						{
							// Every tree-tagged object within 75 units of a spawned Castle is
							// destroyed. A tree 74 units away is removed, and one at 75 is kept.
							GameObject[] trees = GameObject.FindGameObjectsWithTag("Tree");
							for(int t=0; t < trees.Length; t++)
							{
								if(Vector3.Distance(unitObject.transform.position, trees[t].transform.position) < 75)
								{
									UnityEngine.Object.Destroy(trees[t]);
								}
							}
						}
					}

					// Guard mode assumes an AI component. It turns off moveSlowlyTowardsFarTargets
					// and, for units without Distance_AI, scales followDistance: 4 becomes 8, 2 or
					// 1.
					if(battleData.objects[i].guardMode)
					{
						unitObject.GetComponent<AI>().moveSlowlyTowardsFarTargets = false;

						if(unitObject.GetComponent<Distance_AI>() == null)
						{
							if(battleData.objects[i].doubleDistance)
							{
								unitObject.GetComponent<AI>().followDistance *= 2;
							}
							else if(battleData.objects[i].halfDistance)
							{
								unitObject.GetComponent<AI>().followDistance *= 0.5f;
							}
							else if(battleData.objects[i].quarterDistance)
							{
								unitObject.GetComponent<AI>().followDistance *= 0.25f;
							}
						}
					}
				}
			}



			/*
			-1 = Target
			-2 = Character
			-3 = Castle
			-4 = King
			*/
		}

		// With a character placed, the scene camera is removed. Without one, the game switches to
		// spectate and moves the main camera to the saved pose.
		if(useSpectateCamera)
		{
			UnityEngine.Object.Destroy(sceneCamera.gameObject);
		}
		else
		{
			pauseMenu.SpectateButtonClicked();
			UnityEngine.Camera.main.transform.position = battleData.cameraPosition;
			UnityEngine.Camera.main.transform.rotation = battleData.cameraRotation;
		}
		// Applied on top of the branch above, so a placed character can still be overridden by the
		// spectate view.
		if(battleData.spectateOnly)
		{
			pauseMenu.SpectateButtonClicked();
			UnityEngine.Camera.main.transform.position = battleData.cameraPosition;
			UnityEngine.Camera.main.transform.rotation = battleData.cameraRotation;
		}



		// Mode 0 is team elimination, 1 reaches the target and 2 defeats the king in EndGamePanel.
		// Any other value leaves gameModeIndex at -1, so only player death ends the game.
		if(battleData.gamemodeIndex == 0)
		{
			endGamePanel.gameModeIndex = 0;
		}
		else if(battleData.gamemodeIndex == 1)
		{
			endGamePanel.gameModeIndex = 1;
			endGamePanel.targetObject = target;

			// The first CharacterMovementController found is treated as the player. The player is
			// assigned only in modes 1 and 2.
			if(GameObject.FindObjectOfType<CharacterMovementController>() != null)
			{
				endGamePanel.player = GameObject.FindObjectOfType<CharacterMovementController>().gameObject;
			}
		}
		else if(battleData.gamemodeIndex == 2)
		{
			endGamePanel.gameModeIndex = 2;
			endGamePanel.king = king;

			if(GameObject.FindObjectOfType<CharacterMovementController>() != null)
			{
				endGamePanel.player = GameObject.FindObjectOfType<CharacterMovementController>().gameObject;
			}
		}

		// In read-only mode, the second child of the end-game pause menu is made non-interactive;
		// otherwise it is re-enabled.
		if(CustomBattleEditorRuntimeData.readOnlyMode)
		{
			endGamePanel.backgroundPauseMenu.transform.GetChild(1).GetComponent<UnityEngine.UI.Button>().interactable = false;
		}
		else
		{
			endGamePanel.backgroundPauseMenu.transform.GetChild(1).GetComponent<UnityEngine.UI.Button>().interactable = true;
		}



		// Called after every object has been spawned, so the UnitManager starts with the full
		// roster.
		unitManager.StartWork();
	}

	/// <summary>
	/// Releases the time stop from prepareGame and removes this canvas object.
	/// </summary>
	public void startGame()
	{
		timeController.setTimeScale(1);

		Destroy(gameObject);
	}
}

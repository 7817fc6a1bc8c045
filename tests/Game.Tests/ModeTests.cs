/*
 * Starts Conquest and King of the Hill from the menu, plays each to its result text, and checks
 * the team counts, armor and winner. The later tests set up ConquestData or KingOfTheHillData
 * directly and place idle units with put. They then step time in Session waits to check ticket and
 * timer drains, flag ownership and the error shown for a missing map. Every helper reads the lines
 * of the session most recently made by start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Conquest and King of the Hill: set up in MainMenu, played, ended; then the rules they rest on.</summary>
public class ModeTests
{
	Session session;
	List<string> lines => session.lines;

	Session start(string scene, params string[] commands)
	{
		session = new Session(scene);
		session.run(commands);
		return session;
	}

	/// <summary>Waits a second at a time and shows, as a player would, until the end text shows.</summary>
	string playToEnd(Session h, int seconds)
	{
		// Stops early once any result line has shown. Otherwise it runs the full number of
		// seconds, each with its own wait and show.
		for (int i = 0; i < seconds && !lines.Any(l => l.Contains("ResultText [Text] \"")); i++)
		{
			h.run("wait 1");
			h.run("show");
		}
		string end = lines.LastOrDefault(l => l.Contains("ResultText [Text] \""));
		// Keeps the surrounding quotes, for example "\"Red guys won!\"", or returns null if no
		// result ever showed.
		return end == null ? null : end.Substring(end.IndexOf('"'));
	}

	string shown(string name)
	{
		string l = lines.Last(x => x.Contains("/" + name + " ["));
		// From a line ending in BlueTeamText [Text] "60s", the index of ']' plus 2 lands on the
		// opening quote, and Trim leaves 60s.
		return l.Substring(l.IndexOf(']') + 2).Trim('"');
	}

	[Fact]
	public void conquestFromTheMenuCapturesFlagsDrainsTicketsAndEnds()
	{
		Session h = start("LoadingScene", "click EquipmentButton", "set LegPlateToggle on", "click EquipmentCloseButton", "click GameModeButton", "click ConquestModeButton", "click ConquestMapRightButton", "set ConquestPlayerAmountSlider 3",
			"set ConquestTicketsSlider 10", "set ConquestFlagCaptureTimeSlider 1", "set ConquestRespawnTimeSlider 1", "click ConquestPlayButton", "frames 2", "world", "show");
		// With a player amount of 3, the player fills one Blue place, leaving two Blue AIs against
		// three Red ones.
		Assert.Equal(2, Object.FindObjectsOfType<AI>().Count(a => a.GetComponent<Unit>().unitType == Unit.UnitType.Blue));
		Assert.Equal(3, Object.FindObjectsOfType<AI>().Count(a => a.GetComponent<Unit>().unitType == Unit.UnitType.Red));
		Assert.Contains(lines, l => l.Contains("Character(Clone) (-65.0") && l.Contains("Blue player"));
		// The LegPlate pick alone gives the player two Armor children.
		Assert.Equal(2, Object.FindObjectOfType<CharacterMovementController>().GetComponentsInChildren<Armor>().Length);
		Assert.Contains(lines, l => l.EndsWith("FlagProgressbar_B [Slider] 0"));
		Assert.DoesNotContain(lines, l => l.Contains("FlagProgressbar_C"));
		// Either side may win, with either phrasing of the result.
		Assert.Contains(playToEnd(h, 60), new[] { "\"Red guys won!\"", "\"Blue guys won!\"", "\"Red guys win!\"", "\"Blue guys win!\"" });
		Assert.Contains(lines, l => l.Contains("/FlagProgressbar_") && l.EndsWith("[Slider] 1"));
		// The ticket count parsed from between the quotes must have dropped below 10 at some show.
		Assert.Contains(lines, l => l.Contains("TicketsText [Text] \"") && int.Parse(l.Split('"')[1]) < 10);
	}

	[Fact]
	public void kingOfTheHillFromTheMenuDrainsTheLosersTimerAndEnds()
	{
		Session h = start("LoadingScene", "click EquipmentButton", "set HelmetToggle on", "set LegPlateToggle on", "click EquipmentCloseButton", "click GameModeButton", "click KingOfTheHillModeButton", "set KingOfTheHillPlayerAmountSlider 3",
			"set KingOfTheHillCaptureTimeSlider 1", "set KingOfTheHillRespawnTimeSlider 1", "click KingOfTheHillPlayButton", "frames 2", "show");
		Assert.Equal("60s", shown("BlueTeamText"));
		Assert.Equal("Helmet(Clone)", Object.FindObjectOfType<CharacterMovementController>().GetComponent<CharacterArmorBones>().head_end.GetComponentInChildren<Armor>().name);
		Assert.Equal(3, Object.FindObjectOfType<CharacterMovementController>().GetComponentsInChildren<Armor>().Length);
		string end = playToEnd(h, 90);
		// The loser is the side whose timer reached zero or below, and the winner's timer must
		// still be above zero.
		bool blueLost = int.Parse(shown("BlueTeamText").TrimEnd('s')) <= 0;
		Assert.Equal(blueLost ? "\"Red guys won!\"" : "\"Blue guys won!\"", end);
		Assert.True(int.Parse(shown(blueLost ? "RedTeamText" : "BlueTeamText").TrimEnd('s')) > 0);
	}

	/// <summary>Puts a unit of the database that stands still (its AI off) at x, and stops every other AI.</summary>
	static Unit put(string name, float x)
	{
		// Every AI already in the scene is disabled, so only the units placed here decide who
		// holds a point.
		foreach (AI ai in Object.FindObjectsOfType<AI>())
		{
			ai.enabled = false;
		}
		// First throws if no database entry has a prefab of that name.
		GameObject prefab = Resources.Load<EnemyDatabase>("CustomAssets/EnemyDatabase").enemies.First(e => e.prefab.name == name).prefab;
		// The z position is drawn from -3 to 3 around the line z = 0.
		GameObject u = Object.Instantiate(prefab, new Vector3(x, 0f, Random.Range(-3f, 3f)), prefab.transform.rotation);
		u.GetComponent<AI>().enabled = false;
		return u.GetComponent<Unit>();
	}

	List<ConquestFlag.Owner> watch(Session h, ConquestFlag flag, float seconds)
	{
		// Holds the owner at the start followed by each change. A sample is added only when it
		// differs from the last one, so a 2 s watch takes 8 samples yet may return just {Neutral,
		// Blue}.
		List<ConquestFlag.Owner> owners = new List<ConquestFlag.Owner> { flag.owner };
		for (float t = 0f; t < seconds; t += 0.25f)
		{
			h.run("wait 0.25");
			if (owners.Last() != flag.owner)
			{
				owners.Add(flag.owner);
			}
		}
		return owners;
	}

	[Fact]
	public void conquestRespawnsCostATicketFlagsFollowTheUnitCountAndHeldFlagsDrainTickets()
	{
		ConquestData.Init(Assets.conquestMaps()[0].prefab, 1, 30, 1, 1, true, false);
		Session h = start("Conquest", "frames 2");
		ConquestGamePanel panel = Object.FindObjectOfType<ConquestGamePanel>();
		Unit red = Object.FindObjectsOfType<AI>().Single(a => a.GetComponent<Unit>().unitType == Unit.UnitType.Red).GetComponent<Unit>();
		red.GetComponent<HealthComponent>().addDamage(1000f);
		h.run("wait 1.5");
		Assert.Contains(Object.FindObjectsOfType<Unit>(), u => u.unitType == Unit.UnitType.Red && u != red && u.GetComponent<AI>() != null);
		// Killing the single Red AI makes it respawn within 1.5 s at a cost of one Red ticket,
		// from 30 to 29.
		Assert.Equal(new[] { 30, 29 }, new[] { panel.blueTickets, panel.redTickets });

		ConquestFlag flag = panel.flags[2].flag;
		put("Swordsman_Ally", 35f);
		put("Swordsman_Ally", 35f);
		// Two Blue units at x 35 capture flags[2] from neutral, and holding it drains Red's
		// tickets by one or two in 2 s.
		Assert.Equal(new[] { ConquestFlag.Owner.Neutral, ConquestFlag.Owner.Blue }, watch(h, flag, 2f));
		Assert.InRange(panel.redTickets, 27, 28);
		put("Swordsman_Enemy", 35f);
		put("Swordsman_Enemy", 35f);
		put("Swordsman_Enemy", 35f);
		// Three Red units outnumber the two Blue ones, so the flag passes through neutral to Red,
		// and Blue then loses one or two tickets.
		Assert.Equal(new[] { ConquestFlag.Owner.Blue, ConquestFlag.Owner.Neutral, ConquestFlag.Owner.Red }, watch(h, flag, 3f));
		Assert.InRange(panel.blueTickets, 28, 29);
		Assert.Equal(ConquestFlag.Owner.Neutral, panel.flags[1].flag.owner);
	}

	[Fact]
	public void theHillGoesToTheSideWithMoreUnitsNearItAndAMissingMapIsReported()
	{
		KingOfTheHillData.Init(Assets.kingOfTheHillMaps()[0].prefab, 1, 1, 1, true);
		Session h = start("KingOfTheHill", "frames 2");
		KingOfTheHillGamePanel panel = Object.FindObjectOfType<KingOfTheHillGamePanel>();
		put("Swordsman_Ally", 5f);
		h.run("wait 2");
		// A lone ally near the hill leaves Blue's timer at 60 while Red's timer falls about 2 in 2
		// s.
		Assert.Equal(60f, panel.blueTime);
		Assert.InRange(panel.redTime, 57.9f, 58.1f);
		put("Swordsman_Enemy", -5f);
		put("Swordsman_Enemy", 5f);
		h.run("wait 2");
		// Two enemies now outnumber the ally, so Blue's timer falls instead.
		Assert.InRange(panel.blueTime, 57.9f, 58.1f);

		KingOfTheHillData.mapPrefab = null;
		start("KingOfTheHill", "frames 2");
		// With no map prefab, the error line is printed and no unit is spawned.
		Assert.Contains("CRITICAL ERROR WHILE LOADING THE KING OF THE HILL MAP!", lines);
		Assert.Empty(Object.FindObjectsOfType<Unit>());
	}
}

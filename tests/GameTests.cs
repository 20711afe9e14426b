using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

// The engine stand-in holds one scene and one clock for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test for each thing the game does, through the start's own scenes, driven by gamepad state
// and the stand-in's loop.
public class GameTests
{
	readonly StringWriter log = new StringWriter();
	/// <summary>
	/// xUnit makes a new class instance for each test, so each test gets fresh gamepads with
	/// nothing held.
	/// </summary>
	readonly InputDevice pad0 = new InputDevice(), pad1 = new InputDevice();

	public GameTests()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Console.SetOut(log);
		Engine.scenes["Intro"] = Scenes.Intro;
		Engine.scenes["Prog"] = Scenes.Prog;
		// Devices is static, so gamepads attached by earlier tests are cleared before this test's
		// two are plugged in at indexes 0 and 1.
		InputManager.Devices.Clear();
		InputManager.AttachDevice(pad0);
		InputManager.AttachDevice(pad1);
	}

	/// <summary>
	/// Called between steps, LoadLevel builds the scene at once; the objects exist on return, but
	/// no Start has run until the next Engine.Step.
	/// </summary>
	static Player Load()
	{
		Application.LoadLevel("Prog");
		return Find<Player>("Player0");
	}

	static T Find<T>(string name) where T : Component
	{
		return GameObject.Find(name).GetComponent<T>();
	}

	static void Run(float seconds)
	{
		// Rounding absorbs float error in the division: Run(2.96f) is 148 steps, Run(0.1f) is 5
		// and Run(0.04f) is 2.
		for(int i = 0; i < Math.Round(seconds / Engine.fixedDeltaTime); i++) Engine.Step();
	}

	static void RunUntil(Func<bool> done, float seconds)
	{
		// This stops at the first step after which done holds, runs at most seconds / 0.02 steps
		// (6.1 s gives up to 305), and fails if done never holds.
		for(int i = 0; i < seconds / Engine.fixedDeltaTime && !done(); i++) Engine.Step();
		Assert.True(done());
	}

	int Count(string text)
	{
		// Splitting on the text yields one more piece than there are occurrences: a log holding it
		// twice splits into 3 pieces, giving 2.
		return log.ToString().Split(text).Length - 1;
	}

	static Gem NewGem(int altar)
	{
		// The copy enters the scene at the prefab's place, the origin, not at the altar, and it
		// has no parent.
		return ((GameObject)UnityEngine.Object.Instantiate(Find<Altar>("Altar" + altar).gemPrefab)).GetComponent<Gem>();
	}

	static IEnumerable<SpriteRenderer> Sprites(Player player)
	{
		return player.GetComponent<PlayerAnimation>().animator.transform.Cast<Transform>().Select(t => t.GetComponent<SpriteRenderer>());
	}

	static Gem GemUnder(Transform parent)
	{
		// Single throws unless the parent has exactly one child, so this also checks that no
		// second gem is there.
		return parent.Cast<Transform>().Single().GetComponent<Gem>();
	}

	static void Kill(Player player)
	{
		// This uses the bridge's death zone, switched on by hand; the one step lets Engine.Touch
		// report the overlap.
		GameObject zone = Find<Bridge>("Bridge").deathZone;
		zone.SetActive(true);
		player.transform.position = zone.transform.position;
		Engine.Step();
	}

	[Fact]
	public void IntroLoadsProgThreeSecondsAfterItStarts()
	{
		Application.LoadLevel("Intro");
		// 148 steps reach 2.96 s after loading, before the switch; 5 more bring the time to 3.06
		// s, after it.
		Run(2.96f);
		Assert.Equal("Intro", Application.loadedLevelName);
		Run(0.1f);
		Assert.Equal("Prog", Application.loadedLevelName);
	}

	[Fact]
	public void GameStartSetsTheVolumeListensToEachBoatAndPlaysTheAmbience()
	{
		Load();
		// The checks come after one step, the first in which the engine sends Start.
		Engine.Step();
		Assert.Contains("global volume 1", log.ToString());
		Assert.NotNull(Find<Boat>("Boat0").onFull);
		Assert.NotNull(Find<Boat>("Boat1").onFull);
		Assert.Contains("play AmbientFarm", log.ToString());
		Assert.Contains("play AmbientMusic", log.ToString());
	}

	[Fact]
	public void EachPlayerTakesTheGamepadAtItsIndexAndOneWithoutIsSwitchedOff()
	{
		// The pad is removed before loading, so the second player finds no gamepad at index 1; the
		// trigger check below shows that InputManager still updates the remaining pad.
		InputManager.Devices.Remove(pad1);
		Load();
		Engine.Step();
		Assert.Same(pad0.Action1, Find<Player>("Player0").device.action1);
		Assert.Null(GameObject.Find("Player1"));
		pad0.RightTrigger.State = true;
		Engine.Step();
		Assert.True(pad0.RightTrigger.IsPressed);
	}

	[Fact]
	public void TheStickAcceleratesAndTurnsThePlayerUpToItsCapWhichGemsLower()
	{
		Player player = Load();
		pad0.RightTrigger.State = true;
		pad0.Direction.Y = -1;
		Run(1);
		Assert.True(player.transform.position.y < -1);
		Assert.Equal(-1, player.transform.right.y, 3);
		Assert.InRange(player.rigidbody.velocity.magnitude, 5, 5.4f);

		// Two gems give 20 - 2 * 2 = 16 and a top speed of 4; six gems would give 8 and 2, which
		// the floors of 10 and 3 override.
		for(int i = 0; i < 2; i++) player.myChariot.Load(NewGem(0));
		Engine.Step();
		Assert.Equal(16, player.acceleration);
		Assert.Equal(4, player.maxSpeed);
		for(int i = 0; i < 4; i++) player.myChariot.Load(NewGem(0));
		Run(1);
		Assert.Equal(10, player.acceleration);
		Assert.Equal(3, player.maxSpeed);
		Assert.InRange(player.rigidbody.velocity.magnitude, 3, 3.3f);
	}

	[Fact]
	public void TheDashSetsTheDashSpeedDropsTheCartAndWaitsForItsDelay()
	{
		Player player = Load();
		pad0.RightTrigger.State = true;
		Run(0.1f);
		Assert.NotNull(player.myChariot);
		pad0.Action1.State = true;
		Run(0.04f);
		Assert.InRange(player.rigidbody.velocity.x, 14, 15);
		Assert.Null(player.myChariot);

		pad0.Action1.State = false;
		Engine.Step();
		// The second press comes 3 steps (0.06 s) after the first and gives no dash; the third
		// comes 23 steps (0.46 s) after the first and does dash.
		pad0.Action1.State = true;
		Run(0.1f);
		Assert.True(player.rigidbody.velocity.magnitude < 6);
		pad0.Action1.State = false;
		Run(0.3f);
		pad0.Action1.State = true;
		Run(0.04f);
		Assert.True(player.rigidbody.velocity.magnitude > 13);
	}

	[Fact]
	public void TheNearestFreeCartTurnsFollowsWhileTowedAndDropsOnReleaseOrOutOfReach()
	{
		Player player = Load();
		Chariot cart0 = Find<Chariot>("Chariot0"), cart1 = Find<Chariot>("Chariot1");
		Run(0.04f);
		Assert.Same(player, cart0.playerLookingAt);
		Assert.Equal(-1, cart0.transform.right.y, 3);

		pad0.RightTrigger.State = pad1.RightTrigger.State = true;
		Run(0.1f);
		Assert.True(cart0.isAttached && cart1.isAttached);
		// A zero speed keeps the second cart from following, so player 1 pulls out of reach and
		// that cart detaches, unlike the first.
		cart1.speed = 0;
		pad0.Direction.Y = pad1.Direction.Y = -1;
		Run(1);
		Assert.InRange(Vector3.Distance(player.transform.position, cart0.transform.position), 1.5f, 1.65f);
		Assert.False(cart1.isAttached);
		pad0.RightTrigger.State = false;
		Run(0.1f);
		Assert.False(cart0.isAttached);
		Assert.Null(player.myChariot);

		// A player passing a cart that looks at another cannot grab it later from afar.
		Player player1 = Find<Player>("Player1");
		pad1.RightTrigger.State = false;
		player1.transform.position = cart0.transform.position;
		Run(0.04f);
		Assert.Same(player, cart0.playerLookingAt);
		player1.transform.position = new Vector3(0, 5, 0);
		Engine.Step();
		pad1.RightTrigger.State = true;
		Run(0.04f);
		Assert.Null(player1.myChariot);
	}

	[Fact]
	public void ADashIntoTheWeakPointDropsTheOthersCartAndAWalkDoesNot()
	{
		Player player0 = Load(), player1 = Find<Player>("Player1");
		pad0.RightTrigger.State = true;
		Run(0.1f);
		// Player 1 starts left of player 0's weak point at x -6.75 and at first only walks into
		// it.
		player1.transform.position = new Vector3(-9, 0, 0);
		pad1.Direction.X = 1;
		Run(1.2f);
		Assert.NotNull(player0.myChariot);

		player1.transform.position = new Vector3(-9, 0, 0);
		pad1.Direction.X = 0;
		pad1.Action1.State = true;
		Run(0.2f);
		Assert.Null(player0.myChariot);
	}

	[Fact]
	public void AnEmptyAltarSpawnsOnItsTimerWithParticlesAndThunderAfterTheFirstGem()
	{
		Load();
		Altar altar = Find<Altar>("Altar0");
		Engine.Step();
		// The altar's first gem comes on the first step without thunder; ThunderStrike is expected
		// only with later spawns.
		Assert.True(altar.hasGem && altar.particules[0].isPlaying);
		Assert.Equal(0, Count("ThunderStrike"));

		pad0.RightTrigger.State = true;
		// Towing upward for 1.5 s takes player 0 from (-6, 0) onto Altar0 at (-6, 5), where it
		// collects the gem.
		pad0.Direction.Y = 1;
		Run(1.5f);
		pad0.RightTrigger.State = false;
		pad0.Direction.Y = 0;
		Assert.False(altar.hasGem);
		Assert.True(altar.particules[0].isStopped);
		RunUntil(() => altar.hasGem, 10.1f);
		Assert.True(altar.particules[0].isPlaying);
		Assert.NotNull(GameObject.Find("Thunder"));
		Assert.Equal(1, Count("CameraShake"));
		Assert.Equal(1, Count("ThunderStrike"));
	}

	[Fact]
	public void TheAltarManagerPutsItsGemsOnEmptyAltarsUpToItsCap()
	{
		Load();
		Altar[] altars = { Find<Altar>("Altar0"), Find<Altar>("Altar1"), Find<Altar>("Altar2") };
		// Engine.Send skips disabled behaviours, so the altars' own Start and timers never run,
		// and any gem must come from the manager.
		foreach(Altar altar in altars) altar.enabled = false;
		Engine.Step();
		Assert.Equal(1, altars.Count(altar => altar.hasGem));
		Run(25);
		Assert.Equal(2, altars.Count(altar => altar.hasGem));
		// A cap of -1 lets the manager fill the third altar as well.
		Find<AltarManager>("AltarManager").maxGemsAtSameTime = -1;
		Run(10.1f);
		Assert.Equal(3, altars.Count(altar => altar.hasGem));
	}

	[Fact]
	public void ATowingPlayerLoadsTheAltarsGemOnceAndOneWithoutACartLeavesIt()
	{
		Player player = Load();
		Altar altar0 = Find<Altar>("Altar0"), altar1 = Find<Altar>("Altar1");
		Engine.Step();
		Gem gem = GemUnder(altar0.gemSpawnPoint), other = GemUnder(altar1.gemSpawnPoint);
		pad0.RightTrigger.State = true;
		// Player 1 walks to Altar1 without a cart, so that altar's gem has to stay there.
		pad0.Direction.Y = pad1.Direction.Y = 1;
		Run(1.5f);
		Chariot cart = player.myChariot;
		Assert.Equal(1, cart.gemsCount);
		Assert.Same(cart.transform, gem.transform.parent);
		Assert.True(Vector3.Distance(gem.transform.position, cart.gemBox.transform.position) <= 0.71f);
		Assert.Equal("Gem", gem.spriteRenderer.sortingLayerName);
		Assert.False(gem.isCollectible);
		Assert.False(altar0.hasGem);
		Assert.Equal(1, Count("play CollectSnap"));
		Assert.False(cart.Load(gem));
		Assert.Equal(1, cart.gemsCount);

		Assert.True(altar1.hasGem && other.isCollectible && altar1.particules[0].isPlaying);
		Assert.Same(altar1.gemSpawnPoint, other.transform.parent);
	}

	[Fact]
	public void TheOwnerUnloadsEachGemIntoTheChestOfItsColourAndTheHolderLightsIt()
	{
		Player player0 = Load(), player1 = Find<Player>("Player1");
		Boat boat = Find<Boat>("Boat0");
		pad0.RightTrigger.State = pad1.RightTrigger.State = true;
		Run(0.1f);
		Gem blue = NewGem(0), red = NewGem(1), secondBlue = NewGem(0);
		foreach(Gem gem in new[] { blue, red, secondBlue }) player0.myChariot.Load(gem);
		player1.myChariot.Load(NewGem(2));
		// Player 1's yellow gem is parked at Boat0, which is not its boat; the count of 1 below
		// shows that nothing is unloaded there.
		player1.transform.position = new Vector3(-10, 0, 0);
		player1.myChariot.transform.position = new Vector3(-10, 1.5f, 0);
		Run(0.1f);
		Assert.Equal(1, player1.myChariot.gemsCount);
		player1.transform.position = new Vector3(10, 5, 0);

		pad0.Direction.X = -1;
		Run(1);
		Assert.Equal(0, player0.myChariot.gemsCount);
		Assert.True(boat.blueChest.hasGem && boat.redChest.hasGem && !boat.yellowChest.hasGem);
		Assert.False(blue.spriteRenderer.enabled);
		// The second blue gem is destroyed rather than kept, while the blue chest holds the first.
		Assert.True(secondBlue == null);
		GemHolder holder = boat.gemHolder;
		Assert.True(holder.blueFull.activeSelf && holder.redFull.activeSelf && !holder.yellowFull.activeSelf);
		Assert.True(!holder.blueEmpty.activeSelf && !holder.redEmpty.activeSelf && holder.yellowEmpty.activeSelf);
		Assert.Equal(1, Count("play TurninCash"));
	}

	[Fact]
	public void TheFirstFullBoatWinsOnceHidesTheOthersAndTheIntroLoadsAgain()
	{
		Player player0 = Load(), player1 = Find<Player>("Player1");
		pad0.RightTrigger.State = true;
		Run(0.1f);
		// One gem of each colour is enough for the boat to count as full.
		for(int i = 0; i < 3; i++) player0.myChariot.Load(NewGem(i));
		pad0.Direction.X = -1;
		Run(1);
		Assert.Equal(1, Count("play VictoryYabadabadoo"));
		// The loser is marked by a thunder copy 2.5 below its body.
		Assert.Equal(player1.transform.position + Vector3.down * 2.5f, GameObject.Find("Thunder").transform.position);
		Assert.DoesNotContain(Sprites(player1), sprite => sprite.enabled);
		Assert.All(Sprites(player0), sprite => Assert.True(sprite.enabled));
		Assert.Contains("Music volume 0.5", log.ToString());
		Run(4);
		Assert.Contains("Music volume 1", log.ToString());
		Assert.Equal("Prog", Application.loadedLevelName);
		Run(2);
		Assert.Equal("Intro", Application.loadedLevelName);
	}

	[Fact]
	public void TheBridgeBlinksThreeSecondsThenClosesOverItsDeathZoneAndOpensAgain()
	{
		Load();
		Bridge bridge = Find<Bridge>("Bridge");
		GameObject[] visuals = { bridge.bridgeBlink, bridge.bridgeAnimIn, bridge.bridgeAnimOut, bridge.bridgeOut };
		Engine.Step();
		Assert.Equal(new[] { bridge.bridgeAnimIn }, visuals.Where(visual => visual.activeSelf));
		Assert.True(bridge.collider1.activeSelf && bridge.collider2.activeSelf && !bridge.deathZone.activeSelf);

		// 6.1 s covers the longest open delay of 6 s set by the scene.
		RunUntil(() => bridge.bridgeBlink.activeSelf, 6.1f);
		Assert.Equal(new[] { bridge.bridgeBlink }, visuals.Where(visual => visual.activeSelf));
		// The blink lasts about 3 s: the zone is still off at 2.9 s and on by 3.1 s.
		Run(2.9f);
		Assert.False(bridge.deathZone.activeSelf);
		Run(0.2f);
		Assert.Equal(new[] { bridge.bridgeAnimOut }, visuals.Where(visual => visual.activeSelf));
		Assert.True(!bridge.collider1.activeSelf && !bridge.collider2.activeSelf && bridge.deathZone.activeSelf);

		RunUntil(() => bridge.bridgeAnimIn.activeSelf, 6.1f);
		Assert.True(bridge.collider1.activeSelf && !bridge.deathZone.activeSelf);
	}

	[Fact]
	public void ABridgeWithAPlayerOnItClosesOnlyOnceThePlayerLeaves()
	{
		Player player = Load();
		Bridge bridge = Find<Bridge>("Bridge");
		player.transform.position = bridge.transform.position;
		Engine.Step();
		RunUntil(() => bridge.bridgeBlink.activeSelf, 6.1f);
		// With the player on the bridge, the blink goes on past its usual 3 s without closing.
		Run(4);
		Assert.True(bridge.bridgeBlink.activeSelf && !bridge.deathZone.activeSelf);
		player.transform.position = Vector3.zero;
		Run(0.1f);
		Assert.True(bridge.deathZone.activeSelf);
	}

	[Fact]
	public void TheRotatingBridgeSpinsTwoAndAHalfSecondsThenClosesAndOpensAgain()
	{
		Load();
		BridgeRotative bridge = Find<BridgeRotative>("BridgeRotative");
		Engine.Step();
		Assert.Equal("BridgeRotation2", bridge.rotationAnimation.state);
		Assert.Equal(0.16f, bridge.rotationAnimation.normalizedTime);
		Assert.False(bridge.deathZone.activeSelf);

		RunUntil(() => bridge.anticipation.state == "TourniquetRotation", 6.1f);
		// The zone is still off 2.4 s after the anticipation starts and on by 2.6 s.
		Run(2.4f);
		Assert.False(bridge.deathZone.activeSelf);
		Run(0.2f);
		Assert.Equal("BridgeRotation", bridge.rotationAnimation.state);
		Assert.True(!bridge.collider1.activeSelf && !bridge.collider2.activeSelf && bridge.deathZone.activeSelf);

		RunUntil(() => bridge.rotationAnimation.state == "BridgeRotation2", 6.1f);
		Assert.True(bridge.collider1.activeSelf && !bridge.deathZone.activeSelf);
	}

	[Fact]
	public void APlayerInAnActiveDeathZoneDiesAndIsBackAtItsBoatTwoSecondsLater()
	{
		Player player = Load();
		pad0.RightTrigger.State = true;
		pad0.Direction.X = 1;
		Run(0.3f);
		Kill(player);
		Assert.False(player.enabled);
		Assert.Null(player.myChariot);
		Assert.DoesNotContain(Sprites(player), sprite => sprite.enabled);
		Assert.Equal(1, Count("CameraShake"));
		Assert.Equal(1, Count("ThunderStrike"));
		Assert.NotNull(GameObject.Find("Thunder"));
		Vector3 where = player.transform.position;
		Run(1.9f);
		Assert.Equal(where, player.transform.position);

		// The stick is released before the respawn, so the body stays on the spawn point until the
		// positions are compared.
		pad0.Direction.X = 0;
		Run(0.2f);
		Assert.Equal(player.myBoat.spawnPoint.position, player.transform.position);
		Assert.True(player.enabled && player.spawnFX.isPlaying);
		Assert.All(Sprites(player), sprite => Assert.True(sprite.enabled));
	}

	[Fact]
	public void APlayerStartsWithAGemOnItsBackAndGetsANewOneOnRespawnOnlyWhenItHasNone()
	{
		Player player = Load();
		Engine.Step();
		Gem gem = GemUnder(player.gemSpawnPosition);
		Assert.Equal(player.gemSpawnPosition.position, gem.transform.position);
		Assert.Equal(GemColor.Blue, gem.color);

		Kill(player);
		Run(2.1f);
		Assert.Same(gem, GemUnder(player.gemSpawnPosition));
		UnityEngine.Object.Destroy(gem.gameObject);
		Kill(player);
		Run(2.1f);
		Gem newGem = GemUnder(player.gemSpawnPosition);
		Assert.NotSame(gem, newGem);
		Assert.Equal(player.gemSpawnPosition.position, newGem.transform.position);
	}

	[Fact]
	public void TwoPlayersTouchingPlayTheContactSound()
	{
		Player player0 = Load(), player1 = Find<Player>("Player1");
		Engine.Step();
		// At 0.8 apart the two unit boxes overlap and neither is a trigger, so Engine.Touch sends
		// OnCollisionEnter to both.
		player1.transform.position = player0.transform.position + new Vector3(0, 0.8f, 0);
		Assert.Equal(0, Count("ContactBoing"));
		Engine.Step();
		Assert.Contains("play ContactBoing", log.ToString());
	}

	[Fact]
	public void ThePlayerAnimationPlaysDashWalkOrIdleAndTellsTheAnimatorOnlyOfChanges()
	{
		Player player = Load();
		Animator animator = player.GetComponent<PlayerAnimation>().animator;
		Engine.Step();
		Assert.Equal("Idle", animator.state);
		// A state set from outside survives the next step, so PlayerAnimation calls Play only when
		// its own choice changes.
		animator.Play("Other");
		Engine.Step();
		Assert.Equal("Other", animator.state);

		pad0.Direction.Y = -1;
		Run(0.3f);
		Assert.Equal("Walk", animator.state);
		pad0.Action1.State = true;
		Run(0.04f);
		Assert.Equal("Dash", animator.state);
		pad0.Direction.Y = 0;
		Run(3);
		Assert.Equal("Idle", animator.state);
	}

	[Fact]
	public void AnimationUtilStartsItsAnimatorAtTheSetStateLayerTimeAndSpeed()
	{
		Load();
		Engine.Step();
		Animator animator = Find<Animator>("Sea");
		Assert.Equal("Waves", animator.state);
		Assert.Equal(0, animator.layer);
		Assert.Equal(0.25f, animator.normalizedTime);
		Assert.Equal(0.5f, animator.speed);
	}
}

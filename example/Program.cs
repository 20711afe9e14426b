// The start: plays Unity's part and no more. It builds the Intro and Prog scenes in code from the
// scripts' own fields (the art is blank placeholders), plugs in a gamepad per player, loads the
// Intro and runs the loop on lines read from standard input.
using System;
using System.Globalization;
using InControl;
using UnityEngine;

public static class Scenes
{
	public static void Intro()
	{
		new GameObject("Intro").AddComponent<Intro>();
	}

	public static void Prog()
	{
		// Engine.Prefab takes the object out of the engine's list, so the thunder gets no messages
		// or overlaps and GameObject.Find misses it; copies made by Instantiate keep the name
		// Thunder, and that name is what the tests find.
		GameObject thunder = Engine.Prefab(new GameObject("Thunder"));
		// Indexed both by player and by altar: player 0 and Altar0 get Blue, player 1 and Altar1
		// get Red, and Altar2 gets Yellow; the AltarManager gets all three.
		GameObject[] gems = { Gem(GemColor.Blue), Gem(GemColor.Red), Gem(GemColor.Yellow) };
		// Made first so that its Update comes before the altars' own timers.
		GameObject altarManager = new GameObject("AltarManager");

		for(int i = 0; i < 2; i++)
		{
			float side = i == 0 ? -1 : 1;
			Boat boat = Make("Boat" + i, side * 10, 0).AddComponent<Boat>();
			Trigger(boat, 3, 3);
			// Make places the child at the given world point before parenting, and the parent
			// setter keeps that point, so the spawn point lies at (side * 6, 0) wherever the boat
			// is.
			boat.spawnPoint = Make("SpawnPoint", side * 6, 0, boat).transform;
			boat.blueChest = Make("BlueChest", side * 10, 1, boat).AddComponent<ColoredChest>();
			boat.redChest = Make("RedChest", side * 10, 0, boat).AddComponent<ColoredChest>();
			boat.yellowChest = Make("YellowChest", side * 10, -1, boat).AddComponent<ColoredChest>();
			GemHolder holder = boat.gemHolder = Make("GemHolder", side * 11, 0, boat).AddComponent<GemHolder>();
			holder.blueEmpty = Make("BlueEmpty", holder);
			holder.blueFull = Make("BlueFull", holder);
			holder.redEmpty = Make("RedEmpty", holder);
			holder.redFull = Make("RedFull", holder);
			holder.yellowEmpty = Make("YellowEmpty", holder);
			holder.yellowFull = Make("YellowFull", holder);

			// The body is not made a child of the boat because Engine.Touch skips colliders under
			// one root, so a parented body would never touch its own boat.
			GameObject body = Make("Player" + i, side * 6, 0);
			body.tag = ETag.PLAYER;
			body.AddComponent<Rigidbody>().drag = 2;
			body.AddComponent<BoxCollider>();
			Player player = body.AddComponent<Player>();
			// The tests show that 2 gems give 20 - 2 * 2 = 16 acceleration and a top speed of 4,
			// and that six gems stop at the floors of 10 and 3.
			player.acceleration = 20;
			player.accelerationDecreasePerGem = 2;
			player.minAcceleration = 10;
			player.maxSpeedDecreasePerGem = 0.5f;
			player.minMaxSpeed = 3;
			player.myBoat = boat;
			player.thunderPrefab = thunder;
			player.gemPrefab = gems[i];
			player.gemSpawnPosition = Make("GemSpawnPosition", side * 6, 0.5f, player).transform;
			player.spawnFX = Make("SpawnFX", player).AddComponent<ParticleSystem>();
			// The offset is -0.75 in x for both players, not mirrored by side; as a child of the
			// body, its 0.5 trigger never pairs with its own player's collider.
			player.weakPoint = Make("WeakPoint", side * 6 - 0.75f, 0, player).AddComponent<WeakPoint>();
			Trigger(player.weakPoint, 0.5f, 0.5f);
			// This one chained line stores the animator on PlayerAnimation; its Body and Head
			// children are the sprites whose enabled flags the tests read.
			Animator animator = body.AddComponent<PlayerAnimation>().animator = Make("Sprite", player).AddComponent<Animator>();
			Make("Body", animator).AddComponent<SpriteRenderer>();
			Make("Head", animator).AddComponent<SpriteRenderer>();

			// The 4 by 4 trigger, centred 2 above the body, spans y 0 to 4, so it overlaps the
			// player's unit box (y -0.5 to 0.5) from the first step.
			Chariot chariot = Make("Chariot" + i, side * 6, 2).AddComponent<Chariot>();
			Trigger(chariot, 4, 4);
			chariot.gemBox = Make("GemBox", chariot);
			chariot.gemBox.AddComponent<BoxCollider>();
		}

		float[] altarX = { -6, 6, 0 }, altarY = { 5, 5, -5 };
		for(int i = 0; i < 3; i++)
		{
			Altar altar = Make("Altar" + i, altarX[i], altarY[i]).AddComponent<Altar>();
			altar.gameObject.tag = ETag.ALTAR;
			altar.minSpawnTime = 5;
			altar.maxSpawnTime = 10;
			altar.gemPrefab = gems[i];
			altar.gemSpawnPoint = Make("GemSpawnPoint", altar).transform;
			altar.thunderPrefab = thunder;
			altar.particules = new[] { Make("Particles", altar).AddComponent<ParticleSystem>() };
		}
		// AddComponent runs Awake at once, so adding the component only now lets its Awake run
		// with all three altars present, while its object, made earlier, keeps its earlier place
		// in the update order.
		AltarManager manager = altarManager.AddComponent<AltarManager>();
		manager.maxGemsAtSameTime = 2;
		manager.minSpawnTime = 5;
		manager.maxSpawnTime = 10;
		manager.gemPrefabs = gems;

		Bridge bridge = Make("Bridge", 0, 10).AddComponent<Bridge>();
		Trigger(bridge, 3, 3);
		// The death zone is a child of the bridge and starts where the bridge is; because they
		// share a root, the bridge's own trigger never reports it.
		bridge.deathZone = DeathZone(bridge);
		bridge.collider1 = Make("Collider1", bridge);
		bridge.collider2 = Make("Collider2", bridge);
		bridge.bridgeBlink = Make("BridgeBlink", bridge);
		bridge.bridgeAnimIn = Make("BridgeAnimIn", bridge);
		bridge.bridgeAnimIn.AddComponent<Animator>();
		bridge.bridgeAnimOut = Make("BridgeAnimOut", bridge);
		bridge.bridgeOut = Make("BridgeOut", bridge);
		bridge.minOpenDelay = bridge.minCloseDelay = 4;
		bridge.maxOpenDelay = bridge.maxCloseDelay = 6;

		BridgeRotative rotative = Make("BridgeRotative", 0, -10).AddComponent<BridgeRotative>();
		Trigger(rotative, 3, 3);
		rotative.deathZone = DeathZone(rotative);
		rotative.collider1 = Make("Collider1", rotative);
		rotative.collider2 = Make("Collider2", rotative);
		rotative.rotationAnimation = Make("Rotation", rotative).AddComponent<Animator>();
		rotative.anticipation = Make("Anticipation", rotative).AddComponent<Animator>();
		rotative.minOpenDelay = rotative.minCloseDelay = 4;
		rotative.maxOpenDelay = rotative.maxCloseDelay = 6;

		GameObject sea = Make("Sea", 0, 0);
		sea.AddComponent<Animator>();
		AnimationUtil waves = sea.AddComponent<AnimationUtil>();
		waves.startState = "Waves";
		waves.startTime = 0.25f;
		waves.speedRatio = 0.5f;

		// Added last: its Awake looks for the players and their boats.
		new GameObject("GameManager").AddComponent<GameManager>();
	}

	/// <summary>
	/// z is always 0 and every collider here is 1 deep, so overlaps depend only on x and y.
	/// </summary>
	static GameObject Make(string name, float x, float y, Component parent = null)
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(x, y, 0);
		if(parent != null) go.transform.parent = parent.transform;
		return go;
	}

	static GameObject Make(string name, Component parent)
	{
		return Make(name, parent.transform.position.x, parent.transform.position.y, parent);
	}

	static void Trigger(Component owner, float width, float height)
	{
		BoxCollider box = owner.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(width, height, 1);
	}

	static GameObject DeathZone(Component bridge)
	{
		GameObject zone = Make("DeathZone", bridge);
		Trigger(zone.AddComponent<DeathZone>(), 3, 3);
		return zone;
	}

	static GameObject Gem(GemColor color)
	{
		Gem gem = Make("Gem" + color, 0, 0).AddComponent<Gem>();
		// The colour is set before Engine.Prefab; Copy clones fields member by member, so every
		// gem copied from this prefab carries it.
		gem.color = color;
		gem.spriteRenderer = gem.gameObject.AddComponent<SpriteRenderer>();
		Trigger(gem, 1, 1);
		return Engine.Prefab(gem.gameObject);
	}
}

public static class Program
{
	const string FORM = "expected: P X Y BUTTONS STEPS, e.g. 0 1 0 - 50 (BUTTONS: d dash, g grab the cart, - none)";

	public static void Main()
	{
		// Invariant culture makes float.TryParse accept 0.5 with a dot and makes Vector3.ToString
		// print one, whatever the machine's settings are.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Engine.scenes["Intro"] = Scenes.Intro;
		Engine.scenes["Prog"] = Scenes.Prog;
		InputDevice[] gamepads = { new InputDevice(), new InputDevice() };
		foreach(InputDevice gamepad in gamepads) InputManager.AttachDevice(gamepad);

		Application.LoadLevel("Intro");
		while(Application.loadedLevelName != "Prog") Engine.Step();
		foreach(string name in new[] { "Boat0", "Boat1", "Altar0", "Altar1", "Altar2", "Chariot0", "Chariot1", "Bridge", "BridgeRotative" })
		{
			Console.WriteLine(name + " at " + GameObject.Find(name).transform.position);
		}

		string line;
		while((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			int index = -1, steps = 0;
			float x = 0, y = 0;
			// BUTTONS may be any mix of d, g and -, so dg holds both; a STEPS value of 0 or below
			// passes the check, runs no step and only prints the state.
			if(words.Length != 5 || !int.TryParse(words[0], out index) || index < 0 || index >= gamepads.Length
				|| !float.TryParse(words[1], out x) || !float.TryParse(words[2], out y)
				|| words[3].Trim('d', 'g', '-') != "" || !int.TryParse(words[4], out steps))
			{
				Console.WriteLine(FORM);
				continue;
			}
			InputDevice gamepad = gamepads[index];
			// These values persist until the next valid line, so a held button stays held across
			// every step; InputManager then reports WasPressed only on the first of those steps.
			gamepad.Direction.X = x;
			gamepad.Direction.Y = y;
			gamepad.Action1.State = words[3].Contains("d");
			gamepad.RightTrigger.State = words[3].Contains("g");
			for(int i = 0; i < steps; i++) Engine.Step();

			Console.WriteLine("time " + Time.time.ToString("F2") + ", scene " + Application.loadedLevelName);
			foreach(GameObject go in GameObject.FindGameObjectsWithTag(ETag.PLAYER))
			{
				Chariot chariot = go.GetComponent<Player>().myChariot;
				Console.WriteLine(go.name + " at " + go.transform.position + (chariot == null ? ", no cart" : ", cart with " + chariot.gemsCount + " gems"));
			}
		}
	}
}

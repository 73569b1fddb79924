/*
 * Runs intruder waves. SetStage reads a stage's spawn interval, vent permission and duration;
 * Update then counts the stage timer down and spawns intruders at random entrances, each sent
 * after a valuable picked with weight by worth. Intruders report back through Capture, Escape and
 * IntruderCaught, which update the level's valuables and recycle intruders through a pool. Once
 * the timer is spent and no intruder remains, the level is told time is up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class Mastermind : MonoBehaviour {
	[SerializeField]
	private Intruder intruderPrefab;

	private List<Intruder> activeAgents;
	/// <summary>
	/// Returns a copy, so callers can keep iterating while intruders are returned to the pool.
	/// </summary>
	public List<Intruder> ActiveAgents {
		get {
			return new List<Intruder>(activeAgents);
		}
	}

	private Stack<Intruder> pool;

	Level.Entrance[] entrances;
	/// <summary>
	/// Adds 10 on the tile where each intruder was caught; cleared by SetStage and read through
	/// GetDanger.
	/// </summary>
	int[,] dangerMap;

	// Use this for initialization
	void Start () {
		activeAgents = new List<Intruder>();
		pool = new Stack<Intruder>();
		dangerMap = new int[Level.instance.width,Level.instance.height];
			
	}

	// Update is called once per frame
	void Update () {
		if (Level.instance.Paused) {
			return;
		}
		// Spawning only runs while stage time remains; the timer is clamped at 0 so the else
		// branch is reached once the stage is over.
		if (StageTimer > 0) {
			nextSpawn -= Time.deltaTime;
			StageTimer -= Time.deltaTime;
			if (StageTimer < 0) {
				StageTimer = 0;
			}

			// spawn a new intruder?
			if (nextSpawn <= 0) {
				// Next interval is random between spawnTime/2 and 1.5*spawnTime: spawnTime 2 gives
				// 1 to 3 seconds.
				nextSpawn = Random.value * spawnTime + spawnTime/2;
				SpawnIntruder();
			}

		} else if (activeAgents.Count == 0) {
			Level.instance.TimeUp();
		}
	}

	private void SpawnIntruder() {
		// find a target
		Valuable target = pickTarget();
		if (target != null) {

			Intruder intruder = getIntruder();
			Level.Entrance entrance = null;
			// Resamples entrances until it draws one allowed by the stage; vents are skipped
			// unless the stage enables them.
			while (entrance == null) {
				entrance = entrances[Random.Range(0,entrances.Length)];
				if (!vents && entrance.type == "vent") {
					entrance = null;
				}
			}
			intruder.transform.localPosition = entrance.tile.transform.localPosition;
			intruder.Init(target, this);
		}
	}

	Valuable pickTarget() {
		List<Valuable> potential = Level.instance.GetValuables();
		int totalWorth = 0;
		foreach (Valuable v in potential) {
			totalWorth += v.worth;
		}
		// pick a random spot
		int randomResult = Random.Range(0,totalWorth);
		// give it to the guy
		Valuable valuable = null;
		foreach (Valuable v in potential) {
			randomResult -= v.worth;
			if (randomResult < 0) {
				valuable = v;
				break;
			}
		}
		return valuable;
	}

	/// <summary>
	/// Reuses a pooled intruder when available, else instantiates one under this object; either way
	/// it is activated and tracked as active.
	/// </summary>
	Intruder getIntruder() {
		Intruder i;
		if (pool.Count > 0) {
			i = pool.Pop();
		} else {
			i = (Intruder)Instantiate(intruderPrefab);
			i.transform.parent = transform;
		}
		i.gameObject.SetActive(true);
		activeAgents.Add(i);
		return i;
	}
	void returnIntruder(Intruder intruder) {
		intruder.gameObject.SetActive(false);
		activeAgents.Remove(intruder);
		pool.Push(intruder);
	}

	/*******  WAVE PARAMETERS ***********/
	float spawnTime = 1.0f;
	float nextSpawn = 0f;
	bool vents;
	float stageTimer = 0f;
	public float StageTimer {
		get {
			return stageTimer;
		}
		private set {
			stageTimer = value;
		}
	}
	public void SetStage(JSONNode stage) {
		Level level = Level.instance;
		// set up the stage!
		nextSpawn = 0;
		entrances = level.GetEntrances().ToArray();
		spawnTime = stage["spawn_timer"].AsFloat;
		vents = stage["vents"].AsBool;
		StageTimer = stage["time"].AsFloat;
		dangerMap = new int[Level.instance.width,Level.instance.height];
	}


	public void Capture(Intruder intruder, Valuable loot) {
		Level.instance.ValuableCaptured(intruder, loot);

		intruder.GiveLoot(loot);
		// rebalance targets of other guys
		foreach (Intruder i in activeAgents) {
			// Every other intruder heading for the taken valuable is retargeted, or runs when
			// nothing is left to steal.
			if (i.target == loot && i != intruder) {
				Valuable target = pickTarget();
				if (target != null) {
					i.Init(target, this);
				} else {
					i.Run();
				}
			}
		}
	}

	public void Escape(Intruder intruder) {
		if (intruder.loot != null) {
			Level.instance.ValuableStolen(intruder.loot);
			intruder.loot = null;
		}
		returnIntruder(intruder);	
	}

	public void IntruderCaught(Intruder intruder, Guard guard) {
		// stop loot
		if (intruder.loot != null) {
			Level.instance.ValuableReturned(intruder.loot);
			intruder.loot = null;
		}
		// add danger tiles
		dangerMap[intruder.x,intruder.y] += 10;

		// return intruder
		returnIntruder(intruder);
	}

	public List<Tile> CreateExitList(Intruder i) {
		return Level.instance.GetExits();
	}

	public int GetDanger(int x, int y) {
		return dangerMap[x,y];
	}
}

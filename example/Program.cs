/*
 * Builds a test scene in code and runs it frame by frame. BuildScene empties the scene and the
 * static players list, then makes the ground, a moving platform, a parallax layer, a ball, the
 * audio and commentator objects, and a mech with its parts, tuning curves, switches and a seated
 * player. StartScene must follow it, sending Awake and then Start to every object. Main reads a
 * run length and timed events from the command line, applies each event before the frame of its
 * step, and prints the state every 25 frames; the tests call the same public methods.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Does the engine's part for the game's scripts: builds the scene, as the scene file would, and
/// runs the frame loop on the events given on the command line.
/// </summary>
public static class Program
{
	/// <summary>
	/// One frame and one physics step alike, so 1 second is 50 frames; event times and printed
	/// times are counted in it.
	/// </summary>
	public const float				STEP			= 0.02f;

	private static readonly string[]	s_gameEvents	= { "Leave", "Tip", "BallGained", "BallLost", "GameComplete" };

	//---------------------------------------------------------------
	public static Mech BuildScene()
	{
		// Both lists are static and outlive a build, so clearing them lets BuildScene run again,
		// as the tests do, with no objects or players left from an earlier scene.
		Application.LoadLevel("Arena");
		SystemPlayers.GetPlayers().Clear();
		Time.deltaTime			= STEP;
		Time.fixedDeltaTime		= STEP;

		GameObject ground		= Make("Ground", null, 0f, 0f);
		ground.layer			= LayerMask.NameToLayer("Ground");
		BoxCollider box			= ground.AddComponent<BoxCollider>();
		box.center				= new Vector3(0f, -0.5f, 0f);
		// Centred half a unit below its object, so the top face lies at y 0, and 1000 wide so it
		// spans far along x.
		box.size				= new Vector3(1000f, 1f, 10f);

		MovingPlatform platform	= Make("Platform", null, 20f, 3f).AddComponent<MovingPlatform>();
		platform.gameObject.AddComponent<Rigidbody>();
		platform.m_speed		= 2f;
		platform.m_flipTime		= 1f;

		// Set writes the private field by reflection; the name must match its declaration letter
		// for letter, or GetField gives null and SetValue throws.
		Set(Make("Parallax", null, 10f, 2f).AddComponent<Parallax>(), "m_parralaxMultiplier", 0.5f);
		Make("Ball", null, 4f, 1.5f).AddComponent<Rigidbody>();
		Make("SystemAudio", null, 0f, 0f).AddComponent<SystemAudio>();
		Make("SystemCommentator", null, 0f, 0f).AddComponent<SystemCommentator>();

		GameObject mechObject	= Make("Mech", null, 0f, 1.5f);
		Transform body			= mechObject.transform;
		mechObject.AddComponent<Rigidbody>();
		Mech mech				= mechObject.AddComponent<Mech>();
		Make("Main Camera", body, 0f, 0f).AddComponent<Camera>();

		Transform wheels		= Make("Wheels", body, 0f, -0.6f).transform;
		mech.m_wheels			= new List<WheelCollider>();
		mech.m_wheelVisuals		= new List<Transform>();
		// i * 2 - 1 puts index 0 at local x -1 and index 1 at +1; wheel i and visual i share an
		// index in the two lists.
		for (int i = 0; i < 2; i++)
		{
			// Index 0 is the left wheel, 1 the right.
			WheelCollider wheel			= Make("Wheel" + i, wheels, i * 2f - 1f, 0f).AddComponent<WheelCollider>();
			wheel.radius				= 0.5f;
			wheel.suspensionDistance	= 0.5f;
			// The tests read this rpm to get a surface speed of 60 / 60 * 2π * 0.5, about 3.14.
			wheel.rpm					= 60f;
			mech.m_wheels.Add(wheel);
			mech.m_wheelVisuals.Add(Make("WheelVisual" + i, wheels, i * 2f - 1f, 0f).transform);
		}

		mech.m_thrusterObject			= Make("Thruster", body, 0f, 0.5f, 90f).transform;
		mech.m_armObject				= Make("Arm", body, 0.5f, 0f).transform;
		mech.m_handObject				= Make("Hand", mech.m_armObject, 1f, 0f).transform;
		mech.m_jetEffects				= Make("JetEffects", mech.m_thrusterObject, 0f, 0f);
		mech.m_jetEffects.SetActive(false);
		mech.m_teleporter				= Make("Teleporter", body, 0f, 3f).transform;
		mech.m_legFootLeft				= Make("FootLeft", body, -1f, -1f).AddComponent<Rigidbody>();
		mech.m_legFootRight				= Make("FootRight", body, 1f, -1f).AddComponent<Rigidbody>();
		mech.m_magnetHangingArmObject	= Make("MagnetHangingArm", body, 0.5f, 0f).AddComponent<Rigidbody>();
		mech.m_thrusterHangingArmObject	= Make("ThrusterHangingArm", body, 0f, 0.5f).AddComponent<Rigidbody>();

		// Curve takes time and value pairs: this gives 100 at 0 and 0 at 10, so at 3.14 the linear
		// stub curve gives about 68.6.
		mech.m_wheelTorqueCurve			= Curve(0f, 100f, 10f, 0f);
		mech.m_bodyHeightSpeed			= 0.5f;
		mech.m_bodyHeightCurve			= Curve(0f, 0.5f, 1f, 1.5f);
		mech.m_thrustPowerCurve			= Curve(0f, 0f, 0.2f, 1f);
		mech.m_thrustHeightCurve		= Curve(0f, 1f, 30f, 0.2f);
		mech.m_thrustSpeedCurve			= Curve(0f, 1f, 10f, 0f);
		mech.m_thrustSpeedVertCurve		= Curve(0f, 1f, 10f, 0f);
		mech.m_thrusterAcceleration		= 10f;
		mech.m_thrusterDeceleration		= 5f;
		mech.m_thrusterForceCurveSpeed	= 0.01f;
		mech.m_magnetForce				= 2f;
		mech.m_magnetThrowImpulse		= 5f;
		mech.m_magnetAngleMult			= Curve(0f, 1f, 90f, 0f);
		mech.m_magnetDistanceMult		= Curve(0f, 1f, 10f, 0f);
		mech.m_armTopSpeed				= 90f;
		mech.m_armAcceleration			= 300f;
		mech.m_armDeceleration			= 5f;
		mech.m_magnetAngleOffsetY		= Curve(0f, 0f, 180f, 1f, 360f, 0f);
		mech.m_noPlayersShutdownTime	= 2f;
		mech.m_onSideLowerLegsTime		= 2f;

		Set(mech, "m_soundJetStart", Cue("JetStart", false));
		Set(mech, "m_soundJetLoop", Cue("JetLoop", true));
		Set(mech, "m_soundJetEnd", Cue("JetEnd", false));

		// One switch object per Control.eType value, named after it so
		// GameObject.Find(type.ToString()) in Apply and the tests finds it, and parented to the
		// body so GetComponentsInChildren on the mech reaches every switch.
		foreach (Control.eType type in Enum.GetValues<Control.eType>())
		{
			Make(type.ToString(), body, 0f, 0f).AddComponent<Control>().m_type = type;
		}

		GameObject dave			= new GameObject("Dave");
		dave.AddComponent<PlayerDave>().SetInMech(mech);
		SystemPlayers.GetPlayers().Add(new PlayerData(true, dave));

		return mech;
	}

	//---------------------------------------------------------------
	static GameObject Make(string name, Transform parent, float x, float y, float angle = 0f)
	{
		GameObject obj					= new GameObject(name);
		// The parent is set first, so the x and y that follow are local to it; the angle is then
		// set as a world rotation.
		obj.transform.parent			= parent;
		obj.transform.localPosition		= new Vector3(x, y, 0f);
		obj.transform.eulerAngles		= new Vector3(0f, 0f, angle);
		return obj;
	}

	//---------------------------------------------------------------
	static AnimationCurve Curve(params float[] timesAndValues)
	{
		Keyframe[] keys = new Keyframe[timesAndValues.Length / 2];
		for (int i = 0; i < keys.Length; i++)
		{
			keys[i] = new Keyframe(timesAndValues[i * 2], timesAndValues[i * 2 + 1]);
		}
		return new AnimationCurve(keys);
	}

	//---------------------------------------------------------------
	static AudioCue Cue(string name, bool loop)
	{
		// The cue's name becomes the name of the object SystemAudio.Play creates, which Print and
		// the tests look for.
		return new AudioCue { name = name, m_clip = new AudioClip { name = name }, m_loop = loop };
	}

	//---------------------------------------------------------------
	// Private serialized fields are set as the scene loader sets them.
	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}

	//---------------------------------------------------------------
	public static void StartScene()
	{
		// Every object gets Awake before any gets Start, so static instances stored in Awake exist
		// when Start runs.
		Send("Awake");
		Send("Start");
	}

	//---------------------------------------------------------------
	public static void Frame()
	{
		// Scripts set velocities in FixedUpdate, Simulate moves every Rigidbody by velocity times
		// STEP, and Update then sees the moved positions.
		Send("FixedUpdate");
		Physics.Simulate(STEP);
		Send("Update");
	}

	//---------------------------------------------------------------
	static void Send(string message)
	{
		// FindObjectsOfType returns a copy, so objects made while a message is sent, such as new
		// audio sources, first receive a later Send.
		foreach (GameObject obj in GameObject.FindObjectsOfType<GameObject>())
		{
			obj.SendMessage(message);
		}
	}

	//---------------------------------------------------------------
	static void Apply(string name, Mech mech)
	{
		switch (name)
		{
			case "Leave":			GameObject.Find("Dave").GetComponent<PlayerDave>().SetInMech(null); break;
			case "Tip":				mech.transform.eulerAngles = new Vector3(0f, 0f, 90f); break;
			case "BallGained":		mech.OnBallGained(); break;
			case "BallLost":		mech.OnBallLost(); break;
			case "GameComplete":	mech.OnGameComplete(); break;
			// Main accepts no other names, so Find meets only switch objects here.
			default:				GameObject.Find(name).GetComponent<Control>().ToggleSwitch(); break;
		}
	}

	//---------------------------------------------------------------
	static int Main(string[] args)
	{
		// Parsing and printing then use a dot as decimal separator whatever the machine's culture.
		CultureInfo.CurrentCulture	= CultureInfo.InvariantCulture;
		List<(int step, string name)> events = new List<(int step, string name)>();
		float length				= 0f;

		// No arguments or a non-numeric length leave valid false, and the loop then stops at the
		// first bad event.
		bool valid = args.Length > 0 && float.TryParse(args[0], out length);
		for (int i = 1; valid && i < args.Length; i++)
		{
			string[] parts	= args[i].Split('@');
			float at		= 0f;
			valid			= (Enum.IsDefined(typeof(Control.eType), parts[0]) || Array.IndexOf(s_gameEvents, parts[0]) >= 0)
								&& parts.Length <= 2 && (parts.Length == 1 || float.TryParse(parts[1], out at));
			events.Add(((int)Math.Round(at / STEP), parts[0]));
		}

		if (!valid)
		{
			Console.Error.WriteLine("usage: Example SECONDS [NAME[@SECONDS] ...], NAME a switch type or " + string.Join(", ", s_gameEvents));
			return 2;
		}

		Mech mech = BuildScene();
		StartScene();

		for (int step = 0; step < Math.Round(length / STEP); step++)
		{
			// Events fall before the frame of their step, in command-line order when they share
			// one; an event past the last step never happens.
			foreach ((int step, string name) e in events)
			{
				if (e.step == step)
				{
					Apply(e.name, mech);
				}
			}

			Frame();

			// Prints after frames 25, 50 and so on, labelled with the time reached, 0.50s first.
			if ((step + 1) % 25 == 0)
			{
				Print((step + 1) * STEP, mech);
			}
		}

		return 0;
	}

	//---------------------------------------------------------------
	static void Print(float time, Mech mech)
	{
		Rigidbody body		= mech.GetComponent<Rigidbody>();
		Rigidbody ball		= GameObject.Find("Ball").rigidbody;
		string on			= "";
		string sounds		= "";

		foreach (Control cont in mech.gameObject.GetComponentsInChildren<Control>())
		{
			// Each entry adds a leading space, so none prints as [ ] and two as [ WheelsLeft
			// ThrusterOn ].
			on += cont.GetOn() ? " " + cont.m_type : "";
		}

		foreach (AudioSource source in GameObject.FindObjectsOfType<AudioSource>())
		{
			sounds += source.isPlaying ? " " + source.gameObject.name : "";
		}

		// Only wheel 0 is shown for the torques, and the Wheels object's local y for the body
		// height.
		Console.WriteLine($"{time:F2}s mech {V(body.position)} vel {V(body.velocity)} motor {mech.m_wheels[0].motorTorque:F1} brake {mech.m_wheels[0].brakeTorque:F1}"
			+ $" wheelsY {mech.transform.FindChild("Wheels").localPosition.y:F2} jet {mech.m_jetEffects.activeSelf} thruster {mech.m_thrusterObject.eulerAngles.z:F1} arm {mech.m_armObject.eulerAngles.z:F1}"
			+ $" magnet {mech.GetMagnetOn()} gained {mech.GetTimeSinceBallGained():F2} lost {mech.GetTimeSinceBallLost():F2} ball {V(ball.position)} vel {V(ball.velocity)}"
			+ $" platformVx {GameObject.Find("Platform").rigidbody.velocity.x:F2} parallax {V(GameObject.Find("Parallax").transform.position)} on [{on} ] sounds [{sounds} ]");
	}

	//---------------------------------------------------------------
	static string V(Vector3 v)
	{
		// Only x and y; z is left out.
		return $"({v.x:F2}, {v.y:F2})";
	}
}
